namespace AbstractNorlaniaAddIn
{
    /// <summary>
    /// Builds the ribbon of one Office application.
    /// </summary>
    public interface IRibbonFactory
    {
        Ribbon Create();
    }
}
