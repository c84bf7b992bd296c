/// <summary>
/// Exposes one read-only integer property; implementers only have to supply a getter.
/// </summary>
public interface IPaletteSource
{
    int PaletteID { get; }
}
