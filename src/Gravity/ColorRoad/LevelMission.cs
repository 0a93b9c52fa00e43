/*
 * Tracks one KPI objective with a per-level goal and a final goal. ReceiveEvent folds matching KPI
 * values into a counter kept in the wrapped message. CurrentLevelCompleted and Completed apply the
 * same comparison rule, against CurrentTargetValue and maxTargetValue respectively. A caller such
 * as ObjectiveManager polls both after each event, then calls OnCurrentComplete or OnComplete,
 * which set the message state to Completed and raise the matching event. Id, state and progress
 * live in the message, not here.
 */
using System;
using System.Reflection;

namespace Gravity.ColorRoad
{
	/// <summary>
	/// 包含当前关的目标值，并且完成后可以触发CurrentLevelMissionCompleted事件
	/// </summary>
	public class LevelMission : ILevelObjective
	{
		/// <summary>
		/// Backing store for MissionID, State and CurrentValue, and also the Tag, so a lookup by
		/// that message finds this mission.
		/// </summary>
		private IMissionMessage message;
		private KPIType type;
		private KPIValueOperation valueOperation;
		private KPICompleteFunction completeFunction;
		/// <summary>
		/// Per-level goal, public so callers can move it on to the next level; the int CurrentValue
		/// is promoted to long when compared with it.
		/// </summary>
		public long CurrentTargetValue;
		private long maxTargetValue;
		
		public event Action CurrentLevelMissionCompleted; 
		public event Action MissionCompleted;
		
		public LevelMission(IMissionMessage message, KPIType type, KPIValueOperation valueOperation, KPICompleteFunction completeFunction, long maxTargetValue, long currentTargetValue)
		{
			this.message = message;
			this.type = type;
			this.valueOperation = valueOperation;
			this.completeFunction = completeFunction;
			this.maxTargetValue = maxTargetValue;
			this.CurrentTargetValue = currentTargetValue;
		}
		
		public int MissionID
		{
			get { return this.message.MissionID; }
			set { this.message.MissionID = value; }
		}
		public MissionState State
		{
			get { return this.message.State; }
			set { this.message.State = value; }
		}
		public int CurrentValue
		{
			get { return this.message.CurrentValue; }
			set { this.message.CurrentValue = value; }
		}
		public object Tag
		{
			get { return this.message; }
		}
		public bool Completed
		{
			get
			{
				switch (this.completeFunction)
				{
					case KPICompleteFunction.Never:
						return false;
					case KPICompleteFunction.Less:
						return this.CurrentValue < this.maxTargetValue;
					case KPICompleteFunction.LessEqual:
						return this.CurrentValue <= this.maxTargetValue;
					case KPICompleteFunction.Greater:
						return this.CurrentValue > this.maxTargetValue;
					// Example: maxTargetValue 10 and CurrentValue 10 gives true here, while Less
					// above gives false.
					case KPICompleteFunction.GreaterEqual:
						return this.CurrentValue >= this.maxTargetValue;
					case KPICompleteFunction.Equal:
						return this.CurrentValue == this.maxTargetValue;
					case KPICompleteFunction.NotEqual:
						return this.CurrentValue != this.maxTargetValue;
					case KPICompleteFunction.Always:
						return true;
					default:
						logger.Error("Unsupported function {0}", this.completeFunction);	
						return false;
				}
			}
		}
		public bool CurrentLevelCompleted
		{
			get
			{
				// Once OnCurrentComplete has set the state to Completed, this returns false, so
				// the level callback is not raised again on later events while the state stays
				// Completed.
				if (this.State == MissionState.Completed)
				{
					return false;
				}
				switch (this.completeFunction)
				{
					case KPICompleteFunction.Never:
						return false;
					case KPICompleteFunction.Less:
						return this.CurrentValue < this.CurrentTargetValue;
					case KPICompleteFunction.LessEqual:
						return this.CurrentValue <= this.CurrentTargetValue;
					case KPICompleteFunction.Greater:
						return this.CurrentValue > this.CurrentTargetValue;
					case KPICompleteFunction.GreaterEqual:
						return this.CurrentValue >= this.CurrentTargetValue;
					case KPICompleteFunction.Equal:
						return this.CurrentValue == this.CurrentTargetValue;
					case KPICompleteFunction.NotEqual:
						return this.CurrentValue != this.CurrentTargetValue;
					case KPICompleteFunction.Always:
						return true;
					default:
						logger.Error("Unsupported function {0}", this.completeFunction);	
						return false;
				}
			}
		}
		
		/// <summary>
		/// Events of another KPI type are ignored. Add accumulates (3 then +2 gives 5), Overwrite
		/// replaces, and OverTop keeps the larger value (7 then 5 stays 7); any other operation
		/// leaves the counter unchanged.
		/// </summary>
		public void ReceiveEvent(KPIType type, int value)
		{
			if (this.type != type)
			{
				return;
			}

			if (this.valueOperation == KPIValueOperation.Add)
			{
				this.CurrentValue += value;
			}
			else if (this.valueOperation == KPIValueOperation.Overwrite)
			{
				this.CurrentValue = value;
			}
			else if (this.valueOperation == KPIValueOperation.OverTop)
			{
				if (value > this.CurrentValue)
				{
					this.CurrentValue = value;
				}
			}
		}
		
		// 这个event需要用户自行注册
		public void OnCurrentComplete()
		{
			// A state other than Process is only logged; the state is still set to Completed and
			// the event still fires.
			if (this.State != MissionState.Process)
			{
				logger.Warn("Invalid mission state {0}", this.State);
			}
			this.State = MissionState.Completed;
			if (this.CurrentLevelMissionCompleted != null)
			{
				this.CurrentLevelMissionCompleted();
			}
		}
		
		public void OnComplete()
		{
			if (this.State != MissionState.Process)
			{
				logger.Warn("Invalid mission state {0}", this.State);
			}
			
			this.State = MissionState.Completed;
			if (this.MissionCompleted != null)
			{
				this.MissionCompleted();
			}
			logger.Info("Mission {0} completed", this.MissionID);
		}
		
		/// <summary>
		/// The initializer runs inside the type's static constructor, so DeclaringType is
		/// LevelMission; protected so derived classes share it.
		/// </summary>
		protected static readonly ILogger logger = new UnityLogger(MethodInfo.GetCurrentMethod().DeclaringType);
	}
}
