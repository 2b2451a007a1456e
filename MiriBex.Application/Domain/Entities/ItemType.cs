namespace MiriBex.Domain.Entities;

/// <summary>Whether a catalogue item is a physical product or a service.</summary>
public enum ItemType
{
    Product,
    Service,
}
