/*
 * Loads several TrueType fonts embedded as assembly resources into one private font collection the
 * first time the class is used, then creates Font objects by family name. A lookup checks the
 * embedded families first and falls back to an installed font with that name.
 */
namespace DG.Resources
{
  using System;
  using System.IO;
  using System.Reflection;
  using System.Runtime.InteropServices;

  using System.Drawing;
  using System.Drawing.Text;

  public static class Fonts
  {
      static PrivateFontCollection pfc;
      // Each font buffer stays pinned as long as pfc, which reads it while it lives.
      static System.Collections.Generic.List<GCHandle> pinnedFonts = new System.Collections.Generic.List<GCHandle>();

      static Fonts()
      {
          pfc = new PrivateFontCollection();
          LoadEmbeddedFont("WARTORN_.TTF");
          LoadEmbeddedFont("octin prison free.ttf");
          LoadEmbeddedFont("LeArchitect.ttf");
          LoadEmbeddedFont("STAMPACT.TTF");
          LoadEmbeddedFont("Old_Rubber_Stamp.ttf");
      }
      
      static void LoadEmbeddedFont(string sFont)
      {
#pragma warning disable
          // The resource name is the "DG.Resources.Fonts." prefix followed by the file name passed
          // in.
          Stream fontStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("DG.Resources.Fonts."+sFont);
          // Prepare a memory buffer for the font.
          byte[] fontdata = new byte[fontStream.Length];
          fontStream.Read(fontdata, 0, (int)fontStream.Length);
          fontStream.Close();
          // Add the font to the private font collection.
          GCHandle fonthandle = GCHandle.Alloc(fontdata, GCHandleType.Pinned);
          try
          {
              IntPtr fontmemptr = Marshal.UnsafeAddrOfPinnedArrayElement(fontdata, 0);
              pfc.AddMemoryFont(fontmemptr, fontdata.Length);
          }
          finally
          {
              // The handle is stored in the finally block, so the buffer stays pinned for the
              // collection even if AddMemoryFont throws.
              pinnedFonts.Add(fonthandle);
          }
      }
      public static Font EmbeddedFont(string sName, float emSize)
      {
          foreach (FontFamily family in pfc.Families)
          {
              // The comparison is ordinal and case-sensitive, and the first matching family wins.
              if (family.Name == sName)
              {
                  return new Font(family, emSize);
              }
          }
          // When no embedded family matches, the name is resolved among the fonts installed on the
          // system.
          return new Font(sName, emSize);
      }
  }
}
