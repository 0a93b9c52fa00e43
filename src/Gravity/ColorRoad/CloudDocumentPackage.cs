namespace Gravity.ColorRoad
{
    /// <summary>
    /// Body of the cloud document download reply; no field of it is read yet.
    /// </summary>
    public class CloudDocumentPackage
    {
    }
}
