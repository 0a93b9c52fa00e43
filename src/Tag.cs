using UnityEngine;

/// <summary>
/// [Tag] marks a string field as a tag picker; CheckTag tells whether an object has one of the tags.
/// </summary>
public class Tag : PropertyAttribute
{
    public static bool CheckTag(GameObject obj, string[] tags)
    {
        foreach (var tag in tags)
        {
            if (obj.CompareTag(tag))
            {
                return true;
            }
        }
        return false;
    }

    public static bool CheckTag(Component component, string[] tags)
    {
        return CheckTag(component.gameObject, tags);
    }
}
