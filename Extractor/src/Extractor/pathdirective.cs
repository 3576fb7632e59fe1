/*
 * Holds a path with a create flag and fills two lists from comma-separated text: access rules and
 * file attributes. Each parse method clears its list first, so a second call replaces earlier
 * entries instead of adding to them. Security parsing is strict and stops on a bad right or access
 * type, while attribute parsing quietly drops any entry it cannot read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;

namespace Extractor
{
    public class pathdirective
    {
        public string path;
        public bool create;

        public List<FileSystemAccessRule> Security = new List<FileSystemAccessRule>();
        public List<System.IO.FileAttributes> Attributes = new List<System.IO.FileAttributes>();

        public void ParseSecurity(string security)
        {
            // Cleared first, so a null string leaves the list empty rather than keeping old rules.
            // A right or access type that is not known throws, so no rule is dropped unseen.
            Security.Clear();

            try
            {
                string[] ss = security.Split(',');
                foreach (string s in ss)
                {
                    try
                    {
                        // Each entry has the form identity:rights:type, so "Users:Read:Allow"
                        // gives an Allow rule granting Read to Users; an entry with any other
                        // number of parts is skipped without error.
                        string[] ps = s.Split(':');
                        if ((ps != null) && (ps.Length == 3))
                        {
                            // Every rule inherits to both child folders and files, with no special
                            // propagation.
                            FileSystemAccessRule rule = new FileSystemAccessRule(ps[0],
                                                                                (FileSystemRights)Enum.Parse(typeof(FileSystemRights), ps[1]),
                                                                                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                                                                                        PropagationFlags.None,
                                                                                            (AccessControlType)Enum.Parse(typeof(AccessControlType), ps[2]));

                            Security.Add(rule);

                        }
                    }
                    catch (ArgumentException ex)
                    {
                        // The message carries the raw entry, and the parse error is kept as the
                        // inner exception.
                        throw new ApplicationException("Bad security entry in the install map: " + s, ex);
                    }
                }
            }
            catch (NullReferenceException) { }
        }

        public void ParseAttributes(string attributes)
        {
            Attributes.Clear();

            // A null string makes Split throw, and the outer catch then leaves the list empty.
            try
            {
                string[] ss = attributes.Split(',');

                foreach (string s in ss)
                {
                    try
                    {
                        // A name that does not parse is dropped by the empty catch, so the list
                        // may hold fewer items than the text had.
                        Attributes.Add((System.IO.FileAttributes)Enum.Parse(typeof(System.IO.FileAttributes), s));

                    }
                    catch { }
                }
            }
            catch { }
        }

    }
}
