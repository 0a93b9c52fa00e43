/*
 * A MonoBehaviour holding only a private IsInit flag, initially false.
 */
using UnityEngine;

public class ScreenManagerInitState : MonoBehaviour
{
    private bool IsInit = false;
}
