public interface IBindable
{
    /// <summary>
    /// Takes no arguments and returns nothing, so each implementer decides its effect.
    /// </summary>
    void Bind();
    void Unbind();
}
