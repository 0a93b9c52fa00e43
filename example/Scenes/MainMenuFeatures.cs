/*
 * Adds the main menu's feature objects to a scene already built by MainMenuScene, so Build must
 * run after that builder. It locates the ScreenManagerEx, hangs a gallery panel under the same
 * canvas, and registers the gallery as a screen state. It then creates the bound asset list, the
 * tutorial tip on the Car tab, the audio sources, the unlock effect and the toast view model.
 * Buttons links the two by pushing that state from a command published under the binding source
 * "Features".
 */
using System.Collections.Generic;
using System.Linq;
using Gravity.ColorRoad;
using Gravity.DataBinding;
using UnityEngine;

/// <summary>
/// The main menu's features, added to the scene MainMenuScene builds: the asset gallery (its panel,
/// the GameAssetsMenu state, a list view handing its CollectionView to the view model), the audio
/// manager with its sources, the unlock effect, the toast, and the tutorial guide with one node on
/// the gallery's Car tab (source "Features" holds the buttons that open the gallery).
/// </summary>
public static class MainMenuFeatures
{
    public const string BackgroundMusic = "MainMenuBgm";
    public const string ButtonClick = "ButtonClick";

    public static void Build()
    {
        var screens = Object.FindObjectOfType<ScreenManagerEx>();
        // The canvas is taken as the parent of the manager's first panel, so the manager needs at
        // least one panel; an empty panels array makes index 0 throw.
        var canvas = screens.panels[0].transform.parent;

        new GameObject(GameAssetsViewModel.BindName).AddComponent<GameAssetsViewModel>();

        var gallery = UiKit.CreatePanel(canvas, "GameAssetsPanel", true, true);
        gallery.AddComponent<DataContext>().sourceName = GameAssetsViewModel.BindName;
        // AddState appends the state to screenStates and the gallery to panels, skipping
        // duplicates; the command in Buttons pushes this state by the same name.
        UiKit.AddState(screens, UiKit.State(ScreenPanelsContainer.GameAssetsMenu, ScreenManagerEx.ScreenStateTag.Storable, gallery));

        var itemPrefab = new GameObject("AssetItem");
        itemPrefab.AddComponent<DataContext>();
        var nameBinder = itemPrefab.AddComponent<PropertyBinder>();
        // Each list item's GameObject name is bound to its AssetName, which is why GalleryItems
        // can be read by asset name.
        nameBinder.sourcePath = "AssetName";
        nameBinder.targetProperty = "name";
        EngineHost.AsPrefab(itemPrefab);

        var list = gallery.AddComponent<ContainerControlBinder>();
        list.sourcePath = "GameAssetsList";
        list.collectionViewPath = "CollectionView";
        list.itemPrefab = itemPrefab;
        list.container = UiKit.CreatePanel(gallery.transform, "AssetList").transform;

        var tabs = UiKit.CreatePanel(gallery.transform, "Tabs");
        var carTab = UiKit.CreatePanel(tabs.transform, "CarToggle");
        var tip = UiKit.CreatePanel(carTab.transform, "TutorialTip");
        tip.SetActive(false);
        var node = carTab.AddComponent<TutorialItemBinder>();
        node.stage = GuideStageType.ChooseAssetsCategory;
        // The tip under the Car tab is the only true target, so it is the object this node
        // switches; it starts hidden.
        node.valuePath = "CurrentState";
        node.trueTargets = new[] { tip };
        node.falseTargets = new GameObject[0];

        var guide = new GameObject("TutorialGuide").AddComponent<TutorialGuideManager>();
        guide.currentStage = GuideStageType.ChooseAssetsCategory;
        guide.guidePanel = UiKit.CreatePanel(guide.transform, "GuidePanel").transform;
        // Layer 5 is Unity's built-in UI layer.
        guide.guidePanel.gameObject.layer = 5;
        guide.hand = UiKit.CreatePanel(guide.transform, "Hand");
        guide.hand.SetActive(false);
        guide.transparentMask = UiKit.CreatePanel(guide.transform, "TransparentMask");
        guide.transparentMask.SetActive(false);

        var audio = new GameObject("GameAudioManager");
        var manager = audio.AddComponent<GameAudioManager>();
        manager.currentUsage = AudioUsage.MainMenuAudio;
        manager.maxSfxVolume = 1f;
        // Only the music child loops and becomes loopBgm; the other children are one-shot sources.
        manager.loopBgm = AudioChild(audio.transform, BackgroundMusic, true);
        // The child's name must match the enum name, since GameAudioEvent names are the names of
        // GameAudioManager's child sources.
        AudioChild(audio.transform, GameAudioEvent.UnlockStory.ToString(), false);
        AudioChild(audio.transform, ButtonClick, false);
        var audioPrefab = new GameObject("BaseAudio");
        audioPrefab.AddComponent<AudioSource>().playOnAwake = false;
        manager.baseAudioPrefab = EngineHost.AsPrefab(audioPrefab);

        var fx = new GameObject("ParticleController").AddComponent<ParticleController>();
        fx.unlockAssetsFx = new GameObject("UnlockAssetsFx").AddComponent<ParticleSystem>();
        fx.unlockAssetsFx.transform.SetParent(fx.transform, false);

        new GameObject(ToastViewModel.BindName).AddComponent<ToastViewModel>();

        new GameObject("FeatureButtons").AddComponent<Buttons>().galleryList = list.container;
    }

    static AudioSource AudioChild(Transform parent, string name, bool loop)
    {
        var source = new GameObject(name).AddComponent<AudioSource>();
        source.transform.SetParent(parent, false);
        // Each source gets an empty AudioClip that carries the source's name.
        source.clip = new AudioClip { name = name };
        source.loop = loop;
        return source;
    }

    /// <summary>
    /// The main menu's gallery button as a bound command, and what the gallery's list shows.
    /// </summary>
    public class Buttons : BindableMonoBehaviour
    {
        public Transform galleryList;

        public ICommand GameAssetsMenu { get; private set; }

        /// <summary>
        /// The asset views the gallery's list holds, by asset name.
        /// </summary>
        public List<GameObject> GalleryItems
        {
            // Enumerating a Transform yields its direct children in sibling order; a new list is
            // built on every read.
            get { return galleryList.Cast<Transform>().Select(t => t.gameObject).ToList(); }
        }

        void Awake()
        {
            GameAssetsMenu = new RelayCommand(() => ScreenManagerEx.Instance.PushState(ScreenPanelsContainer.GameAssetsMenu));
            // Awake publishes this object as source "Features", and OnDestroy removes it so the
            // binding manager keeps no destroyed source.
            BindingManager.Instance.AddSource(this, "Features");
        }

        void OnDestroy()
        {
            BindingManager.Instance.RemoveSource(this);
        }
    }
}
