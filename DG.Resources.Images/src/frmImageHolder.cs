using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;

namespace DG.Resources {
		/// <summary>Holds the image lists that Images.ImageListGet hands out, keyed by list name.</summary>
		public class frmImageHolder : Form {
				public Dictionary<string, ImageList> ImageListHolder = new Dictionary<string, ImageList>();

				public frmImageHolder() {
						// One list of every common image, keyed by the image resource name.
						ImageList imlCommon = new ImageList();
						ResourceSet images = new ResourceManager("DG.Resources.commonimages", GetType().Assembly).GetResourceSet(System.Globalization.CultureInfo.InvariantCulture, true, true);
						foreach (DictionaryEntry entry in images) {
								if (entry.Value is Image) {
										imlCommon.Images.Add((string)entry.Key, (Image)entry.Value);
								}
						}
						ImageListHolder.Add("commonimages", imlCommon);
				}
		}
}
