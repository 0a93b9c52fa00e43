/*
 * Binds a collection at sourcePath in the nearest data context to objects already placed by the
 * sibling ContainerPreprocess, instead of instantiating views. Start creates the binding and adds
 * it to that context, and OnDestroy removes it.
 */
using UnityEngine;
using Gravity.DataBinding;

[RequireComponent(typeof(ContainerPreprocess))]
public class ConstantContainerControlBinder : MonoBehaviour, IViewFactory
{
    public string sourcePath;
    public Transform container;

    private IBinding binding;
    private IDataContext dataContext;

    private ContainerPreprocess preprocess;
    
	void Start () 
    {
        preprocess = GetComponent<ContainerPreprocess>();
        if(preprocess == null)
        {
            Debug.LogError("preprocess is null");
        }
        CreateBinding();
        dataContext = BindingUtility.FindDataContext(transform);
        if (dataContext == null)
        {
            Debug.LogError("Failed to find DataContext");
        }
        else
        {
            dataContext.AddBinding(binding);
        }
    }

    void OnDestroy()
    {
        if (dataContext != null)
            dataContext.RemoveBinding(binding);
    }

    public void CreateBinding()
    {
        binding = new CollectionBinding(sourcePath, this);
    }

    public GameObject CreateViewItem()
    {
        // Each call consumes the next prepared object. Passing false to SetParent keeps its local
        // layout under container.
        GameObject view = preprocess.GetViewItem();
        view.transform.SetParent(container, false);
        return view;

    }

    public void ReleaseViewItem(GameObject viewItem)
    {
    }
}
