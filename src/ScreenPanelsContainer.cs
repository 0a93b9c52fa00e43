/*
 * Holds string constants that name menus and message boxes, each equal to its own identifier, plus
 * one shared MessageBoxArgs object.
 */
using UnityEngine;

public class ScreenPanelsContainer
{
    // 就存放一些panel
    public const string MainMenu = "MainMenu";
    public const string SkinMenu = "SkinMenu";
    public const string GameAssetsMenu = "GameAssetsMenu";
    public const string SignInMenu = "SignInMenu";

    public const string TermlyAvatarMenu = "TermlyAvatarMenu";
    public const string GainedAvatarMessageBox = "GainedAvatarMessageBox";

    public const string SelectPowerUpMessageBox = "SelectPowerUpMessageBox";
    public const string VirtualFindMessageBox = "VirtualFindMessageBox";
    public const string InGameSelectPowerUpMessageBox = "InGameSelectPowerUpMessageBox";
    public const string InGameVirtualFindMessageBox = "InGameVirtualFindMessageBox";

    public const string GameSettlementMenu = "GameSettlementMenu";
    public const string SoloGameSettlementMenu = "SoloGameSettlementMenu";

    public const string RoyaleStatisticMenu = "RoyaleStatisticMenu";

    private static MessageBoxManager.MessageBoxArgs dummyMsgBoxArgs;
    /// <summary>
    /// Built with the parameterless constructor the first time it is read and reused after that, so
    /// every caller gets the same object and sees changes others make to it.
    /// </summary>
    public static MessageBoxManager.MessageBoxArgs DummyMsgBoxArgs
    {
        get
        {
            if (dummyMsgBoxArgs == null)
                dummyMsgBoxArgs = new MessageBoxManager.MessageBoxArgs();
            return dummyMsgBoxArgs;
        }
    }

}
