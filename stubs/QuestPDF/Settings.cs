// A small stand-in for the QuestPDF library, written for this project (it is not QuestPDF).
using QuestPDF.Infrastructure;

namespace QuestPDF;

public static class Settings
{
    public static LicenseType? License { get; set; }
}
