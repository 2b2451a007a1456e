/*
 * Copies a chosen PNG or JPG into the company folder of the app's data directory, named logo plus
 * the lowercase extension, and returns that stored path. RemoveLogo takes such a path back and
 * deletes the file only when it lies in that folder.
 */
using MiriBex.Application;
using MiriBex.Application.Interfaces;
using MiriBex.Infrastructure.Configuration;

namespace MiriBex.Infrastructure.Storage;

/// <summary>Keeps the company logo as Company/logo.png|jpg|jpeg in the application's data folder.</summary>
public class CompanyLogoStorage : ICompanyLogoStorage
{
    private static readonly string[] AllowedExtensions = [".png", ".jpg", ".jpeg"];

    public string StoreLogo(string sourceFilePath)
    {
        // The extension is lowered, so Logo.JPG is accepted and stored as logo.jpg. An earlier
        // logo.png stays on disk when a JPG is stored.
        var extension = Path.GetExtension(sourceFilePath).ToLowerInvariant();
        if (!AllowedExtensions.Contains(extension))
        {
            throw new ValidationException("The logo must be a PNG or JPG image.");
        }

        if (!File.Exists(sourceFilePath))
        {
            throw new ValidationException("The selected logo file could not be found.");
        }

        var destination = Path.Combine(AppPaths.CompanyFolder, "logo" + extension);
        // The copy is skipped when the user picks the stored logo itself, since copying a file
        // onto itself would throw.
        if (!string.Equals(Path.GetFullPath(sourceFilePath), destination, StringComparison.OrdinalIgnoreCase))
        {
            File.Copy(sourceFilePath, destination, overwrite: true);
        }

        return destination;
    }

    public void RemoveLogo(string logoPath)
    {
        // An empty path means no logo is stored, so there is nothing to delete.
        if (string.IsNullOrWhiteSpace(logoPath))
        {
            return;
        }

        var fullPath = Path.GetFullPath(logoPath);
        // Only files this storage wrote are deleted; a path elsewhere on disk is left alone.
        if (string.Equals(Path.GetDirectoryName(fullPath), AppPaths.CompanyFolder, StringComparison.OrdinalIgnoreCase)
            && File.Exists(fullPath))
        {
            File.Delete(fullPath);
        }
    }
}
