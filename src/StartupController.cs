/*
 * Runs the ITask components of the configured workers one after another and publishes a weighted
 * overall Progress under the binding name Startup. Awake turns weights into shares and queues the
 * tasks, and Start launches the first. Each frame, Update polls the current task and moves to the
 * next once it reports IsDone. When the queue is empty, a start button appears; pressing it lets
 * loadingTask activate its scene, and Progress then follows that task.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Gravity;
using Gravity.DataBinding;

public class StartupController : BindableMonoBehaviour
{
	[Serializable]
	public class TaskConfig
	{
		public GameObject worker;
		public float weight = 1.0f;
		internal float percentage;
	}
	public TaskConfig[] configs;
	public SceneLoadingTask loadingTask;
	public bool enableDebug = true;

	private bool showLoading = true;

	ITask currentTask;
	Queue<ITask> pendingList;
	Dictionary<ITask, TaskConfig> configDictionary;

    float progress;

	float doneProgress;
	bool done;
	/// <summary>
	/// 是否显示开始游戏的按钮
	/// </summary>
	private bool showStartGameButton;
	/// <summary>
	/// 是否点击按钮，如果点击按钮，从新场景开始计算进度，因为此时已经是新场景，需要用时间去播放按钮动画
	/// </summary>
	private bool clickedBtn;

	/// <summary>
	/// 点击开始游戏的回调
	/// </summary>
	public ICommand StartGame
	{
		get;
		set;
	}

    public float Progress
    {
        get { return progress; }
        set
        {
            SetProperty(ref progress, value);
        }
    }

	public bool ShowLoading
	{
		get { return showLoading; }
		set{ SetProperty (ref showLoading, value);}
	}
	/// <summary>
	/// 显示开始游戏按钮
	/// </summary>
	public bool ShowStartGameButton
	{
		get{ return showStartGameButton; }
		set{ SetProperty(ref showStartGameButton, value);}
	}

	void Awake()
	{
		configDictionary = new Dictionary<ITask, TaskConfig>();
		pendingList = new Queue<ITask>();
		StartGame = new RelayCommand (StartGameFunc);
		float allWeight = 0.0f;
		foreach(var c in configs)
		{
			allWeight += c.weight;
		}
		foreach(var c in configs)
		{
			// Each share is the weight over the total, e.g. weights 1, 1 and 2 give 0.25, 0.25 and
			// 0.5. A worker without an ITask is skipped, but its weight stays in the total.
			c.percentage = c.weight / allWeight;
			var task = c.worker.GetComponent<ITask>();
			if(task == null)
			{
				Debug.LogErrorFormat("Invalid worker {0}", c.worker.name);
				continue;
			}
			pendingList.Enqueue(task);
			// Dictionary.Add throws on a duplicate key, so each worker must supply a distinct
			// ITask.
			configDictionary.Add(task, c);
		}
	}

	void Start ()
	{
		StartNextTask();
		BindingManager bm = BindingManager.Instance;
		bm.AddSource(this, "Startup");
	}

	void OnDestroy ()
	{
		BindingManager bm = BindingManager.Instance;
		if(bm != null)
		{
			bm.RemoveSource(this);
		}
	}

	// Update is called once per frame
	void Update ()
	{
		if(currentTask != null)
		{
			if(currentTask.IsDone)
			{
				StartNextTask();
			}
			else
			{
				TaskConfig config = configDictionary[currentTask];
				// Progress is the finished shares plus the running task's fraction of its own
				// share: with 0.5 done and a 0.5-share task at 0.4, Progress is 0.7.
				Progress = doneProgress + currentTask.Progress * config.percentage;
			}
		}
		// The button stays shown until it is clicked; after the click, Progress mirrors the scene
		// loading task.
		if(done && !clickedBtn)
		{
			ShowLoading = false;
			ShowStartGameButton= true;
		}
		if(clickedBtn)
		{
			Progress = loadingTask.Progress;
		}
	}

	void StartNextTask()
	{
		if(pendingList.Count == 0)
		{
			if(enableDebug)
			{
				Debug.Log("All done");
			}
			currentTask = null;
			Progress = 1.0f;
            done = true;
			return;
		}

		if(currentTask != null)
		{
			
			var config = configDictionary[currentTask];
			// The finished task's share is added before the next task is dequeued; once the queue
			// is empty, the branch above sets Progress straight to 1.
			doneProgress += config.percentage;
			Progress = doneProgress;
		}
		currentTask = pendingList.Dequeue();

		if(enableDebug)
		{
			TaskConfig config = configDictionary[currentTask];
			Debug.LogFormat("Start next task {0}", config.worker.name);
		}
		currentTask.StartTask();
	}

	/// <summary>
	/// 点击开始游戏的按钮
	/// </summary>
	public void StartGameFunc()
	{
		clickedBtn = true;
        loadingTask.ActiveTheSceneLoadedJustNow();
	}

}
