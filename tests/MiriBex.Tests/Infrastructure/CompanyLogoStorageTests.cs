/*
 * Covers storing and removing the company logo. A PNG source is copied to Company/logo.png in the
 * data folder with its bytes intact, and the source is left in place. A .txt source is refused
 * with a validation message. Removal deletes the stored copy but leaves a file outside the company
 * folder alone.
 */
using MiriBex.Application;
using MiriBex.Application.Interfaces;

namespace MiriBex.Tests.Infrastructure;

public class CompanyLogoStorageTests : DatabaseTest
{
    /// <summary>
    /// Writes a uniquely named file in the system temp folder, outside the data folder; each caller
    /// deletes it in finally.
    /// </summary>
    private static string TempFile(string extension, byte[] content)
    {
        var path = Path.Combine(Path.GetTempPath(), "miribex-logo-" + Guid.NewGuid().ToString("N") + extension);
        File.WriteAllBytes(path, content);
        return path;
    }

    [Fact]
    public void A_png_is_copied_into_the_company_folder_and_a_text_file_is_refused()
    {
        // Bytes 1, 2, 3 are not a real PNG yet are accepted, so acceptance here does not depend on
        // the content being an image.
        var source = TempFile(".png", [1, 2, 3]);
        var text = TempFile(".txt", [4]);
        try
        {
            var stored = Get<ICompanyLogoStorage>().StoreLogo(source);

            Assert.Equal(Path.Combine(DataFolder, "Company", "logo.png"), stored);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(stored));
            Assert.True(File.Exists(source));

            var ex = Assert.Throws<ValidationException>(() => Get<ICompanyLogoStorage>().StoreLogo(text));
            Assert.Equal("The logo must be a PNG or JPG image.", ex.Message);
        }
        finally
        {
            File.Delete(source);
            File.Delete(text);
        }
    }

    [Fact]
    public void Remove_deletes_a_stored_logo_but_leaves_a_file_outside_the_company_folder()
    {
        var outside = TempFile(".png", [1]);
        try
        {
            var stored = Get<ICompanyLogoStorage>().StoreLogo(outside);

            // The outside source path is passed first and must survive; the stored path is then
            // deleted.
            Get<ICompanyLogoStorage>().RemoveLogo(outside);
            Get<ICompanyLogoStorage>().RemoveLogo(stored);

            Assert.True(File.Exists(outside));
            Assert.False(File.Exists(stored));
        }
        finally
        {
            File.Delete(outside);
        }
    }
}
