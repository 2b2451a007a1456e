namespace MiriBex.Application.Interfaces;

/// <summary>Copies logo files into application-controlled storage.</summary>
public interface ICompanyLogoStorage
{
    /// <summary>Copies the source file and returns the stored path.</summary>
    string StoreLogo(string sourceFilePath);

    /// <summary>Deletes a previously stored logo path when safe.</summary>
    void RemoveLogo(string logoPath);
}
