using System;
using System.Collections.Generic;

namespace Prirerex
{
	/// <summary>
	/// A description of one task switch: the previous and next current nodes, the branch to
	/// activate and the branch to deactivate, each listed from the top down (the twin of
	/// StateTransitionInfo).
	/// </summary>
	public class TaskTransitionInfo
	{
		// ctor/init -------------------------------
		public TaskTransitionInfo(){
			Clear();
		}
		public void Initialize( TaskNode prevcurrent, TaskNode nextcurrent ,object tparam )
		{
			Clear();
			param = tparam;
			prevCurrent = prevcurrent;
			nextCurrent = nextcurrent;

			if( prevcurrent == nextCurrent )
			{	// 自分
				transitionType = TransitionType.None;
			}
			else if( TaskNodeUtil.Contains(prevcurrent,nextcurrent) )
			{	// 先祖が現在を管理しているので
				TaskNode node = TaskNodeUtil.GetNextDepth(prevcurrent,nextcurrent);
				SetActive( node , nextcurrent );
				transitionType = TransitionType.Active;
			}
			else if( TaskNodeUtil.Contains(nextcurrent,prevcurrent) )
			{	// 先祖に対して遷移した
				// TaskNode keeps no active child link: the branch down to the old current is the
				// child of the target on the path to it.
				SetDeactive(TaskNodeUtil.GetNextDepth(nextcurrent,prevcurrent),prevcurrent);
				transitionType = TransitionType.Deactive;
			}
			else
			{	// activeとdeactiveを呼ぶ。肩ずれ、兄弟他
				TaskNode ancestor = TaskNodeUtil.LeastCommonAncestor( prevcurrent , nextcurrent );
				SetDeactive( TaskNodeUtil.GetNextDepth(ancestor,prevcurrent) , prevcurrent );
				TaskNode node = TaskNodeUtil.GetNextDepth(ancestor,nextcurrent);
				SetActive( node , nextcurrent );
				transitionType = TransitionType.ActiveDeactive;
			}
		}
		private void Clear(){
			transitionType = TransitionType.None;
			activeFirst = null;
			activeLast = null;
			deactiveFirst = null;
			deactiveLast = null;
			prevCurrent = null;
			nextCurrent = null;
			deactiveList = null;
			activeList = null;
			param = null;
		}
		private void SetActive( TaskNode first, TaskNode last )
		{
			activeFirst = first;
			activeLast = last;
			activeList = new List<TaskNode>();
			
			TaskNode node = activeFirst;
			for(;;){
				activeList.Add(node);
				if( node == activeLast ){
					break;
				}
				node = TaskNodeUtil.GetNextDepth(node,activeLast);
			}
		}
		private void SetDeactive( TaskNode first, TaskNode last ){
			deactiveFirst = first;
			deactiveLast = last;
			deactiveList = new List<TaskNode>();
			
			TaskNode node = deactiveFirst;
			for(;;){
				deactiveList.Add(node);
				if( node == deactiveLast ){
					break;
				}
				node = TaskNodeUtil.GetNextDepth(node,deactiveLast);
			}
		}
		// propaty ---------------------------------
		public TaskNode activeFirst{
			get;
			private set;
		}
		public TaskNode activeLast{
			get;
			private set;
		}
		public TaskNode deactiveFirst{
			get;
			private set;
		}
		public TaskNode deactiveLast{
			get;
			private set;
		}
		public TaskNode nextCurrent{
			get;
			private set;
		}
		public TaskNode prevCurrent{
			get;
			private set;
		}
		public List<TaskNode> deactiveList{
			get;
			private set;
		}
		public List<TaskNode> activeList{
			get;
			private set;
		}
		public enum TransitionType
		{	// 状態遷移
          None,		// current -> current
          Deactive,	// child  -> parent
          Active,	// parent -> child
          ActiveDeactive
		}
		public TransitionType transitionType{
			get;
			private set;
		}

		public object param{
			get;
			private set;
		}
	}
}
