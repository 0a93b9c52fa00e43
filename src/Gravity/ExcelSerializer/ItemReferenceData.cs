namespace Gravity.ExcelSerializer
{
    /// <summary>
    /// Points a data row at another item by its ID.
    /// </summary>
    public class ItemReferenceData
    {
        public string ItemID;
    }
}
