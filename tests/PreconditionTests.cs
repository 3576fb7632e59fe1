/*
 * Checks how install conditions behave when a prerequisite path is present or missing, by
 * recording the Tell and Download events raised during Engine.Run. Map builds a map with an
 * Installed condition and an exists condition whose tag and response vary. Check runs that map,
 * compares the recorded events with the single expected one (or none), and then checks whether
 * readme.txt was copied and what the error count is.
 */
using System.Collections.Generic;
using System.IO;
using Extractor;
using Xunit;

namespace Tests
{
    public class PreconditionTests
    {
        /// <summary>
        /// The Installed condition is expected to raise nothing, because each case allows at most
        /// one event; the url only appears in the download event text.
        /// </summary>
        static install Map(string sTag, string sResponse)
        {
            return Engine.Load(
                "<install trackingPrefix='x' sourceType='embedded' source='payload.zip'>" +
                "<string key='need' value='The prerequisite is missing.'/>" +
                "<condition check='existscontains' tag='Installed' response='exit' displayKey='need'/>" +
                "<condition check='exists' tag='" + sTag + "' response='" + sResponse + "' url='http://localhost:1/p.exe' displayKey='need'/>" +
                "<component name='docs' displaykey='docs'><package name='p'><copy source='docs/' target=''/></package></component></install>");
        }

        /// <summary>
        /// Each event becomes one string prefixed by its kind, so the order and count can be
        /// compared as a plain array; bCancelDownload sets the answer to every download prompt.
        /// </summary>
        static List<string> Events(install map, bool bCancelDownload)
        {
            List<string> events = new List<string>();
            map.Tell += delegate(object sender, install.TellEventArgs args) { events.Add("tell:" + args.Message); };
            map.Download += delegate(object sender, install.DownloadEventArgs args)
            {
                events.Add("download:" + args.URL + " " + args.Message);
                args.Cancel = bCancelDownload;
            };
            return events;
        }

        static void Check(string sTag, string sResponse, bool bCancelDownload, string sEvent, bool bInstalled)
        {
            install map = Map(sTag, sResponse);
            List<string> events = Events(map, bCancelDownload);
            InstallData data = Engine.Data(map, "docs");
            try
            {
                Engine.Run(map, install.InstallAction.Install, data);
                // A null sEvent means no event at all.
                Assert.Equal(sEvent == null ? new string[0] : new string[] { sEvent }, events.ToArray());
                Assert.Equal(bInstalled, File.Exists(Path.Combine(data.Target, "readme.txt")));
                // A stopped install is expected to count exactly one error.
                Assert.Equal(bInstalled ? 0 : 1, map.Errors);
            }
            finally
            {
                Engine.Forget(map);
                if (Directory.Exists(data.Target))
                    Directory.Delete(data.Target, true);
            }
        }

        [Fact]
        public void MetConditionRaisesNothing()
        {
            Check("%HOME%", "exit", false, null, true);
        }

        [Fact]
        public void MissingPathWithExitTellsAndStops()
        {
            Check("%HOME%/no-such-prerequisite", "exit", false, "tell:The prerequisite is missing.", false);
        }

        [Fact]
        public void MissingPathWithDownloadGoesOnUnlessCancelled()
        {
            // Both runs must raise the same download event, and only the cancelled one stops the
            // install.
            Check("/no-such-prerequisite", "download", false, "download:http://localhost:1/p.exe The prerequisite is missing.", true);
            Check("/no-such-prerequisite", "download", true, "download:http://localhost:1/p.exe The prerequisite is missing.", false);
        }
    }
}
