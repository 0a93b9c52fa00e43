using UnityEngine;

/// <summary>
/// The virtual joystick. Its buttons are the Horizontal and Vertical input axes.
/// </summary>
public class GameInput
{
    public enum JoystickerMode
    {
        Floating,
    }

    public enum VirtualButton
    {
        Horizontal,
        Vertical,
    }

    private class Nested
    {
        internal static readonly GameInput instance = new GameInput();
    }

    public static GameInput Instance
    {
        get
        {
            return Nested.instance;
        }
    }

    public JoystickerMode Joysticker { get; set; }

    public float GetButtonRaw(VirtualButton button)
    {
        return Input.GetAxisRaw(button.ToString());
    }
}
