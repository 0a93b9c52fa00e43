/*
 * A startup task that reads the encrypted Version.json from persistent data and holds startup when
 * the save's version is above what this client accepts. A missing file or an accepted version
 * finishes at once. Otherwise a prompt opens, and this path never sets done.
 */
using UnityEngine;
using System.IO;
using Gravity.ColorRoad;
using Newtonsoft.Json;
using Gravity;

public class VerifyGameDoc : MonoBehaviour, ITask
{
	public string messageBoxName;
	float progress;
	bool done;

	public float Progress
	{
		get{ return progress; }
	}

	public bool IsDone
	{
		get{ return done; }
	}

	public void StartTask ()
	{
		var versionPath = string.Format("{0}/{1}", Application.persistentDataPath, "Version.json");
		var version = TryLoadFromJson<Version>(versionPath);
		if(version == null)
		{
			done = true;
			progress = 1.0f;
			return;
		}

		var saveVersion = version.saveVersion;
		// CompareTo compares strings, not numbers, so "1.0.1" sorts after "1.0.0" and opens the
		// prompt, while "0.9.0" passes.
		if(saveVersion.CompareTo("1.0.0") > 0)
		{
			Debug.LogFormat("Invalid save version {0}, path = {1}", saveVersion, versionPath);
			VerifyGameSaveDocFailed();
		}
		else
		{
			done = true;
			progress = 1.0f;
		}
	}

	void VerifyGameSaveDocFailed()
	{
		var args = new MessageBoxManager.MessageBoxArgs();
		args.titleText = "版本错误";
		args.messageText = "游戏低版本不能使用高版本存档！";
		args.yesText = "确定";
		args.resultCallback = OnMessageBox;
		MessageBoxManager.Instance.Open(messageBoxName, args);
	}

	void OnMessageBox (MessageBoxResult result)
	{
		// Yes quits the application; the box is closed whatever the answer.
		if(result == MessageBoxResult.Yes)
		{
			Application.Quit();
		}
		MessageBoxManager.Instance.Close(messageBoxName, true);
	}

	T TryLoadFromJson<T> (string path)
	{
		if(!File.Exists(path))
		{
			// For a reference type such as Version, default(T) is null, which StartTask treats as
			// having no save.
			return default(T);
		}
		return SaveHelper.Load<T>(path, EncryptionService.Instance);
	}

}
