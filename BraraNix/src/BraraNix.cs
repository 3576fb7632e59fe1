using System;
using System.IO;

namespace BraraNix
{
	public class BraraNix : Extractor.CustomInstall
	{
		public override CustomInstallValidateResponse EndCollectParameters(Extractor.install.InstallAction action, Extractor.IInstallProgress output, Extractor.package p)
		{
			foreach (Extractor.parameter par in p.Parameters)
			{
				if (par.name == "ReportLocation")
				{
					String val = par.Value;
                    // Checks both the raw value and its full path. An empty value, or one with
                    // invalid path characters, has no full path and counts as missing.
                    if (!Directory.Exists(val) && (string.IsNullOrWhiteSpace(val) || val.IndexOfAny(Path.GetInvalidPathChars()) >= 0 || !Directory.Exists(Path.GetFullPath(val))))
                        if (output.OnAsk("Path does not exist: " + val + "  \nDo you want to change it?"))
						{
                            // Answering yes fails validation so the setting can be fixed.
                            // Answering no keeps scanning and ends in ValidateOK.
                            return CustomInstallValidateResponse.ValidateFail_NotOK;
						}
				}
			}
            return CustomInstallValidateResponse.ValidateOK;
		}

	}
}
