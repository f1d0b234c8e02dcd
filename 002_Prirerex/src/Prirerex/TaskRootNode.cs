/*
 * Runs task switches over a tree of TaskNode objects rooted at this node. CurrentTo builds a
 * TaskTransitionInfo for the target after letting nodes redirect it. It then calls hooks on the
 * previous current, on the deactivated branch from the deepest node up, and on the activated
 * branch from the top down. Last, it moves currentTask and calls OnEnterCurrent. The info is held
 * for the whole switch, and a CurrentTo made by a hook meanwhile is kept in the reserve slot and
 * run when the switch ends.
 */
using System;


namespace Prirerex
{
	/// <summary>
	/// Owns the current task and runs every switch (the twin of StateRootNode); only one switch
	/// runs at a time, and a request made during a switch is held in a single slot.
	/// </summary>
	public class TaskRootNode : TaskNode
	{
		// ctor ---------------------------------------------------------
		public TaskRootNode(){
			// The root starts as its own current task, so the first switch is measured from the
			// root.
			UpdateCurrentTask(this);
		}

		// propaty ------------------------------------------------------
		private bool nowTransition{
			// Set by CurrentTo and cleared near the end of each SubTree method, so this is true
			// only while hooks are being called.
			get{return taskTransitionInfo != null; }}
		public TaskTransitionInfo taskTransitionInfo{
			get;
			private set;
		}
		private TaskNode currentTask;
		
		// parentを継いでいるものについて、nextcurrentに至るまでのノードをactivateしていく
		// 現在のものはdeactivateしていく
		private TaskNode reserveNextCurrent;
		private System.Object reserveNextParam;

		/// <summary>
		/// A single slot: a second request during the same switch overwrites the first, so only the
		/// latest one runs.
		/// </summary>
		private void ReserveTo( TaskNode nextcurrent, object param ){
			reserveNextCurrent = nextcurrent;
			reserveNextParam = param;
		}
		private void CurrentToReserve()
		{
			// The slot is emptied before CurrentTo runs, so a request made during that next switch
			// is reserved afresh rather than lost.
			var nextcurrent = reserveNextCurrent;
			var param = reserveNextParam;
			reserveNextCurrent = null;
			reserveNextParam = null;
			if( nextcurrent != null ){
				CurrentTo(nextcurrent,param);
			}
		}
		public void CurrentTo( TaskNode nextcurrent, object param)
		{
			Log.Assert( nextcurrent.rootNode == this, "指定されたノードは管理されていない" );

			if( nowTransition )
			{
				ReserveTo(nextcurrent,param);
				return;
			}
			taskTransitionInfo = MakeTaskTransitionInfo(nextcurrent,param);
			// Null when redirection ends on the current task: no flags are reset and no hook runs.
			if( taskTransitionInfo == null ){
				return;
			}
			// Each switch starts with the stage flags of the nodes it activates and deactivates cleared.
			foreach( var list in new[]{ taskTransitionInfo.activeList, taskTransitionInfo.deactiveList } ){
				if( list != null ){
					list.ForEach( s => s.ResetEndFlg() );
				}
			}

			switch( taskTransitionInfo.transitionType )
			{
			case TaskTransitionInfo.TransitionType.Active:
				ActiveSubTree();
				break;
			case TaskTransitionInfo.TransitionType.Deactive:
				DeactiveSubTree();
				break;
			case TaskTransitionInfo.TransitionType.ActiveDeactive:
				ActiveDeactiveSubTree();
				break;
			default:
				Log.Error("不明なタイプ type:{0}",taskTransitionInfo.transitionType);
				break;
			}
		}
		private TaskTransitionInfo MakeTaskTransitionInfo( TaskNode nextcurrent, object param )
		{
			TaskNode temp = null;
			int loopcount = 0;
			TaskTransitionInfo info = new TaskTransitionInfo();
			// OnForwardCurrentTask may redirect: returning another node restarts with that node,
			// and returning the same node or null accepts. Example: a request for B, where B
			// returns C and C returns C, builds the info for C after one redirect.
			while(true)
			{
				info.Initialize(currentTask,nextcurrent,param);
				temp = nextcurrent.OnForwardCurrentTask(info);
				if( nextcurrent == temp || temp == null ){
					break;
				}
				nextcurrent = temp;
				
				++loopcount;
				// Log.Assert only writes an error, so from the 20th redirect on each one is
				// reported but the loop does not stop.
				Log.Assert( loopcount < 20 ,"ループ異常 loopcount:{0}", loopcount);
			}
			if( nextcurrent == currentTask ){
				return null;
			}
			return info;
		}
		private void UpdateCurrentTask( TaskNode node )
		{
			if( currentTask == node ){
				return;
			}
			currentTask = node;
		}
		private void ActiveSubTree()
		{
			Log.Assert( taskTransitionInfo.activeFirst != null );
			CallLeaveCurrent();
			CallActive();
			CallReadyOpening();
			CallSwitched();

			UpdateCurrentTask( taskTransitionInfo.nextCurrent );
			CallEnterCurrent();

			// Cleared before the reserved request runs, so that request starts a new switch
			// instead of being reserved again.
			taskTransitionInfo = null;

			CurrentToReserve();
		}
		private void DeactiveSubTree()
		{
			Log.Assert( taskTransitionInfo.deactiveFirst != null );
			CallLeaveCurrent();

			CallClosingLeave();
			CallDeactive();
			// The current task is null while OnExit runs on the deactivated nodes.
			UpdateCurrentTask( null );
			CallExit();

			UpdateCurrentTask( taskTransitionInfo.nextCurrent );
			CallEnterCurrent();

			taskTransitionInfo = null;

			CurrentToReserve();
		}
		private void ActiveDeactiveSubTree()
		{
			// deactiveはprevCurrentかいずれかの祖先
			// activeは先祖のみ = deactiveのままなら祖先
			// active+deactiveは兄弟か、肩ずれ

			CallLeaveCurrent();

			CallClosingLeave();
			CallDeactive();
			CallActive();
			CallReadyOpening();
			UpdateCurrentTask( null );
			CallExit();
			CallSwitched();

			UpdateCurrentTask( taskTransitionInfo.nextCurrent );
			CallEnterCurrent();

			taskTransitionInfo = null;

			CurrentToReserve();
		}

		private void CallActive()
		{
			// The activated branch never includes the root, and its last node is its first node or
			// a descendant of it.
			Log.Assert( TaskNodeUtil.IsRoot(taskTransitionInfo.activeFirst)==false );
			Log.Assert( taskTransitionInfo.activeFirst == taskTransitionInfo.activeLast || TaskNodeUtil.Contains(taskTransitionInfo.activeFirst,taskTransitionInfo.activeLast) );
			foreach( var s in taskTransitionInfo.activeList ){
				s.OnActive(taskTransitionInfo);
			}
		}
		// Ready then opening, each on the activated nodes from the top down.
		private void CallReadyOpening()
		{
			foreach( var s in taskTransitionInfo.activeList ){
				s.OnReady(taskTransitionInfo);
			}
			foreach( var s in taskTransitionInfo.activeList ){
				s.OnOpening(taskTransitionInfo);
			}
		}
		// Closing then leave, each on the deactivated nodes from the deepest up.
		private void CallClosingLeave()
		{
			// The list is reversed in place and then restored, so it stays top-down for the later
			// steps and for hooks reading the info.
			taskTransitionInfo.deactiveList.Reverse();
			foreach( var s in taskTransitionInfo.deactiveList ){
				s.OnClosing(taskTransitionInfo);
			}
			foreach( var s in taskTransitionInfo.deactiveList ){
				s.OnLeave(taskTransitionInfo);
			}
			taskTransitionInfo.deactiveList.Reverse();
		}
		private void CallEnterCurrent()
		{
			taskTransitionInfo.nextCurrent.OnEnterCurrent(taskTransitionInfo);
		}
		private void CallLeaveCurrent()
		{
			taskTransitionInfo.prevCurrent.OnLeaveCurrent(taskTransitionInfo);
		}
		private void CallSwitched()
		{
			foreach( var s in taskTransitionInfo.activeList ){
				s.OnSwitched(taskTransitionInfo);
			}
		}
		private void CallDeactive()
		{
			taskTransitionInfo.deactiveList.Reverse();
			foreach( var s in taskTransitionInfo.deactiveList ){
				s.OnDeactive(taskTransitionInfo);
			}
			taskTransitionInfo.deactiveList.Reverse();
		}
		private void CallExit()
		{
			taskTransitionInfo.deactiveList.Reverse();
			foreach( var s in taskTransitionInfo.deactiveList ){
				s.OnExit(taskTransitionInfo);
			}
			taskTransitionInfo.deactiveList.Reverse();
		}
	}
}
