namespace Extractor
{
    /// <summary>Base of the directives that change a file already installed.</summary>
    public class update
    {
    }
}
