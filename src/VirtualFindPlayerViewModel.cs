using System;
using System.Collections;
using Gravity.ColorRoad;
using Gravity.DataBinding;
using UnityEngine;

/// <summary>
/// The search for opponents before a round: new virtual opponents are drawn by the game service
/// while the search box shows for findTime seconds.
/// </summary>
public class VirtualFindPlayerViewModel : BindableMonoBehaviour
{
    private static VirtualFindPlayerViewModel instance;

    public float findTime = 2f;

    public static VirtualFindPlayerViewModel Instance
    {
        get
        {
            if (!instance)
            {
                instance = FindObjectOfType(typeof(VirtualFindPlayerViewModel)) as VirtualFindPlayerViewModel;
                if (!instance)
                {
                    Debug.Log("Can not find VirtualFindPlayerViewModel instance");
                }
            }
            return instance;
        }
    }

    void Awake()
    {
        instance = this;
    }

    void OnDisable()
    {
        instance = null;
    }

    /// <summary>
    /// closeBox closes the search box before onFound runs.
    /// </summary>
    public void FindVirtualPlayer(GameType type, Action onFound, bool closeBox)
    {
        ClientService.Instance.ServerService.RandomVirtualHead();
        StartCoroutine(DoFind(onFound, closeBox));
    }

    IEnumerator DoFind(Action onFound, bool closeBox)
    {
        yield return new WaitForSeconds(findTime);
        if (closeBox)
        {
            MessageBoxManager.Instance.CloseCurrentMessagebox(true);
        }
        onFound();
    }
}
