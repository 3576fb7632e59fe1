/*
 * Loads images, icons and image lists by name from resource tables embedded in this assembly.
 * ImageGet and IconGet pass a parent and key to a lookup helper that tries a parent-prefixed name
 * first, then the bare key. If both fail, they retry the same way with the key "MISSING" before
 * throwing. Resource managers and the assembly are created lazily and kept in static fields, and
 * ResetRM rebuilds only the image manager.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DG.Resources {
		/// <summary>Image and Icon resources.</summary>
		public class Images {
				/// <summary>Changes the culture used for the string resources.</summary>
				/// <param name="sNewCultureID">The new, specific culture ID.</param>
				public static void ChangeStringsResourceCulture(string sNewCultureID) {
						Global.InternalResetCurrentResourceCulture(System.Globalization.CultureInfo.CreateSpecificCulture(sNewCultureID));
						// Only the image manager is recreated here; the icon manager stays as it
						// was.
						ResetRM();
				}

				public static Image ImageGet(string sParent, string sKey) {
						Image imgOutput;

						// Example: parent "Toolbar", key "Save" tries "Toolbar_Save", then "Save";
						// failing both, the second call tries "Toolbar_MISSING", then "MISSING",
						// and only then throws.
						if (!RMGetImage(GetimageRM(), sParent, sKey, out imgOutput)) {
								if (!RMGetImage(GetimageRM(), sParent, "MISSING", out imgOutput)) {
										throw (new System.ApplicationException("Specified resource image not found."));
								}
						}

						return imgOutput;
				}

				public static Icon IconGet(string sParent, string sKey) {
						Icon icnOutput;

						// Same two-stage search as ImageGet, run against the icon table.
						if (!RMGetIcon(GeticonRM(), sParent, sKey, out icnOutput)) {
								if (!RMGetIcon(GeticonRM(), sParent, "MISSING", out icnOutput)) {
										throw (new System.ApplicationException("Specified resource icon not found."));
								}
						}

						return icnOutput;
				}

				private static bool RMGetImage(System.Resources.ResourceManager rm, string sParent, string sKey, out Image imgOutput) {
						if (string.IsNullOrEmpty(sParent)) {
								// GetObject yields null when the name is absent, while a present
								// resource of another type makes the cast throw instead of
								// returning false.
								imgOutput = (Image)(rm.GetObject(sKey, System.Globalization.CultureInfo.CurrentCulture));
						} else {
								// Parent and key are joined with an underscore, so a
								// parent-specific entry overrides the shared entry with the same
								// key.
								imgOutput = (Image)(rm.GetObject(sParent + "_" + sKey, System.Globalization.CultureInfo.CurrentCulture));

								if (imgOutput == null) {
										//fallback...
										imgOutput = (Image)(rm.GetObject(sKey, System.Globalization.CultureInfo.CurrentCulture));
								}
						}

						if (imgOutput == null) {
								//everything failed!
								return false;
						}
						return true;
				}

				private static bool RMGetIcon(System.Resources.ResourceManager rm, string sParent, string sKey, out Icon icnOutput) {
						if (string.IsNullOrEmpty(sParent))  {
								icnOutput = (Icon)(rm.GetObject(sKey, System.Globalization.CultureInfo.CurrentCulture));
						} else {
								icnOutput = (Icon)(rm.GetObject(sParent + "_" + sKey, System.Globalization.CultureInfo.CurrentCulture));

								if (icnOutput == null) {
										//fallback...
										icnOutput = (Icon)(rm.GetObject(sKey, System.Globalization.CultureInfo.CurrentCulture));
								}
						}

						if (icnOutput == null) {
								//everything failed!
								return false;
						}
						return true;
				}
				
				#region Internal methods and properties
				private static System.Reflection.Assembly __Assembly = null;
				private static System.Reflection.Assembly _Assembly {
						get {
								if (__Assembly == null) {
										// An instance is built just to read its type's assembly;
										// the result is cached, so this runs only while the field
										// is still null.
										Images local = new Images();
										__Assembly = local.GetType().Assembly;
								}
								return __Assembly;
						}
				}

				private static System.Resources.ResourceManager GeticonRM() {
						if (_iconsRM == null) {
								// A wrong base name surfaces only when GetObject is first called,
								// as a MissingManifestResourceException.
								_iconsRM = new System.Resources.ResourceManager("DG.Resources.commonicons", _Assembly);
						}

						return _iconsRM;
				}

				private static System.Resources.ResourceManager _imagesRM = null;
				private static System.Resources.ResourceManager _iconsRM = null;

				private static System.Resources.ResourceManager GetimageRM() {
						if (_imagesRM == null) {
								_imagesRM = new System.Resources.ResourceManager("DG.Resources.commonimages", _Assembly);
						}

						return _imagesRM;
				}

				// Resets the image ResourceManager and creates it anew
				public static void ResetRM() {
						// Clearing the field forces GetimageRM to construct a fresh manager,
						// dropping whatever the old one had cached.
						_imagesRM = null;
						GetimageRM();
				}
				#endregion

				/// <summary>Internal image holder that contains resources (these are created in the class and held in anticipation of use).</summary>
				private static frmImageHolder imageHolder = null;

				public static ImageList ImageListGet(string sParent, string sKey) {
						// The holder form is created on first request and reused afterwards.
						if (imageHolder == null) {
								imageHolder = new frmImageHolder();
						}
						// Only sKey picks the list from the holder's ImageListHolder collection.
						return imageHolder.ImageListHolder[sKey];
				}
		}
}
