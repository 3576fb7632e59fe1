namespace Extractor
{
    /// <summary>What a custom-install plug-in may ask of the running install.</summary>
    public interface IInstallProgress
    {
        bool OnAsk(string sMessage);
    }

    /// <summary>Base of the plug-in class that a package's custominstall assembly holds.</summary>
    public abstract class CustomInstall
    {
        public enum CustomInstallValidateResponse { ValidateOK, ValidateFail_NotOK }

        /// <summary>Called after the package's parameters are collected; ValidateFail_NotOK collects them again.</summary>
        public virtual CustomInstallValidateResponse EndCollectParameters(install.InstallAction action, IInstallProgress output, package p)
        {
            return CustomInstallValidateResponse.ValidateOK;
        }
    }
}
