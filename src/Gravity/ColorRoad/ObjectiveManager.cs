/*
 * Holds the active objectives and routes each posted KPI event to all of them, then finishes those
 * that reached a goal. PostEvent only collects finished objectives during the loop, so the list is
 * never changed while it is being enumerated. Level callbacks run next; then completed objectives
 * are removed before their OnComplete runs, and ObjectiveStateChanged fires once if any were
 * removed.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Gravity.ColorRoad
{
	public class ObjectiveManager
	{
		private List<IObjective> objectiveList;
		private static readonly ILogger logger = new UnityLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		// 手动添加对象的时候没有事件回调，需要使用事件来检测
		public event Action ObjectiveStateChanged;
	
		public ObjectiveManager()
		{
			this.objectiveList = new List<IObjective>();
		}
		
		public void Reset()
		{
			this.objectiveList.Clear();
		}
		
		public void AddObjective(IObjective mission)
		{
			this.objectiveList.Add(mission);
		}
		
		public void RemoveObjective(IObjective mission)
		{
			this.objectiveList.Remove(mission);
		}

		public IObjective FindWithTag(object tag)
		{
			// Matches by reference, returning the first objective whose tag is that exact object,
			// or null if none is.
			return this.objectiveList.Find(x => x.Tag == tag);
		}
	
		public void PostEvent(KPIType type, int value)
		{
			List<IObjective> removeList = null;
			List<ILevelObjective> completedLevelObjectiveList = null;
			foreach (IObjective objective in this.objectiveList)
			{
				objective.ReceiveEvent(type, value);
				if (objective.Completed)
				{
					if (removeList == null)
					{
						removeList =  new List<IObjective>();
					}
					removeList.Add(objective);
				}
				
				if (objective is ILevelObjective)
				{
					ILevelObjective levelObjective = objective as ILevelObjective;
					if (levelObjective.CurrentLevelCompleted)
					{
						if (completedLevelObjectiveList == null)
						{
							completedLevelObjectiveList = new List<ILevelObjective>();
						}
						completedLevelObjectiveList.Add(levelObjective);
					}
				}
			}
			
			// Level callbacks run before final completion, so an objective that meets both goals
			// in one event gets OnCurrentComplete first.
			if (completedLevelObjectiveList != null)
			{
				foreach (ILevelObjective levelObjective in completedLevelObjectiveList)
				{
					levelObjective.OnCurrentComplete();
				}
				completedLevelObjectiveList.Clear();
			}
			
			if (removeList != null)
			{
				foreach (IObjective objective in removeList)
				{
					// 先移除，防止回调函数注册新的Mission，导致被清除
					this.objectiveList.Remove(objective);
				}
				
				foreach (IObjective mission in removeList)
				{
					mission.OnComplete();	// 调用代理的mission complete
				}
				removeList.Clear();

				// Fires only when something was removed; level-only completions do not raise it.
				if (this.ObjectiveStateChanged != null)
				{
					this.ObjectiveStateChanged();
				}
			}
		}
	}
}
