namespace OfficeGlobals
{
    /// <summary>
    /// The add-in's form regions, as VSTO generates their collection.
    /// </summary>
    internal sealed class FormRegionCollection : Microsoft.Office.Tools.Outlook.FormRegionCollectionBase
    {
        internal FormRegionCollection(System.Collections.Generic.IList<Microsoft.Office.Tools.Outlook.IFormRegion> list)
            : base(list)
        {
        }
    }
}
