/*
 * A single-stage objective. ReceiveEvent folds values of one KPI type into the progress counter
 * held by the wrapped message, and Completed compares that counter with a fixed int target under
 * the chosen rule. OnComplete marks the message Completed and raises MissionCompleted.
 * ObjectiveManager drives it by calling ReceiveEvent, checking Completed, and calling OnComplete
 * after removing it from its list.
 */
using System;
using System.Reflection;

namespace Gravity.ColorRoad
{
	public class Mission : IObjective
	{
		// 任务对象
		private IMissionMessage message;
		// 目标事件类型
		private KPIType type;
		// 值操作
		private KPIValueOperation valueOperation;
		// 完成触发
		private KPICompleteFunction completeFunction;
		// 目标值
		private int targetValue;
		// 任务完成事件
		public event Action MissionCompleted;
		
		public Mission(IMissionMessage message, KPIType type, KPIValueOperation valueOperation, KPICompleteFunction completeFunction, int targetValue)
		{
			this.message = message;
			this.type = type;
			this.valueOperation = valueOperation;
			this.completeFunction = completeFunction;
			this.targetValue = targetValue;
		} 
		
		// 任务id
		public int MissionID
		{
			// MissionID, State and CurrentValue are read and written through the message, so
			// changes made directly on the message show up here and the reverse.
			get { return this.message.MissionID; }
			set { this.message.MissionID = value; }
		}
		// 任务状态
		public MissionState State
		{
			get { return this.message.State; }
			set { this.message.State = value; }
		}
		// 当前值
		public int CurrentValue
		{
			get { return this.message.CurrentValue; }
			set { this.message.CurrentValue = value; }
		}
		// 附带数据
		public object Tag
		{
			get { return this.message; }
		}
		// 任务是否完成
		public bool Completed
		{
			get
			{
				// Never and Always ignore the counter; an unknown rule is logged and counts as not
				// complete. Example: Less with target 3 and CurrentValue 2 is true, so that rule
				// completes while the value stays below the target.
				switch (this.completeFunction)
				{
					case KPICompleteFunction.Never:
						return false;
					case KPICompleteFunction.Less:
						return this.CurrentValue < this.targetValue;
					case KPICompleteFunction.LessEqual:
						return this.CurrentValue <= this.targetValue;
					case KPICompleteFunction.Greater:
						return this.CurrentValue > this.targetValue;
					case KPICompleteFunction.GreaterEqual:
						return this.CurrentValue >= this.targetValue;
					case KPICompleteFunction.Equal:
						return this.CurrentValue == this.targetValue;
					case KPICompleteFunction.NotEqual:
						return this.CurrentValue != this.targetValue;
					case KPICompleteFunction.Always:
						return true;
					default:
						logger.Error("Unsupported function {0}", this.completeFunction);	
						return false;
				}
			}
		}
		
		/// <summary>
		/// Only events of this mission's KPI type change the counter; with OverTop, values 4 then 9
		/// then 6 leave 9.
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

		public void OnComplete()
		{
			// A wrong prior state is logged but does not stop the state change or the callback.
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
		/// The initializer runs inside the type's static constructor, so DeclaringType resolves to
		/// Mission.
		/// </summary>
		private static readonly ILogger logger = new UnityLogger(MethodInfo.GetCurrentMethod().DeclaringType);
	}
}
