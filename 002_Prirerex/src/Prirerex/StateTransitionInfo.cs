/*
 * Describes one transition of the state tree from prevCurrent to nextCurrent: its type and the
 * paths of nodes to leave and to enter. Initialize classifies the move by ancestry and fills
 * deactiveList and activeList by stepping down with GetNextDepth, so both lists run from the node
 * just below the pivot down to the endpoint. StateRootNode reuses one instance and reinitializes
 * it for each redirect. Hooks can ask for the next node along either path with the GetNextDepth
 * methods.
 */
using System;
using System.Collections.Generic;

namespace Prirerex
{
	public class StateTransitionInfo
	{
		// ctor/init -------------------------------
		public StateTransitionInfo(){
			Clear();
		}
		public void Initialize( StateNode prevcurrent, StateNode nextcurrent ,object tparam )
		{
			Clear();
			param = tparam;
			prevCurrent = prevcurrent;
			nextCurrent = nextcurrent;

			// This compares against the nextCurrent property assigned just above, which holds
			// nextcurrent.
			if( prevcurrent == nextCurrent )
			{	// 自分
				transitionType = TransitionType.None;
			}
			else if( StateNodeUtil.Contains(prevcurrent,nextcurrent) )
			{	// 先祖が現在を管理しているので
				// Example: prev R and next C in R/A/C give node A and activeList [A, C].
				StateNode node = StateNodeUtil.GetNextDepth(prevcurrent,nextcurrent);
				SetActive( node , nextcurrent );
				transitionType = TransitionType.Active;
			}
			else if( StateNodeUtil.Contains(nextcurrent,prevcurrent) )
			{	// 先祖に対して遷移した
				// Example: prev C in R/A/C and next R: the path starts at R.activeChildNode A,
				// giving deactiveList [A, C].
				SetDeactive(nextcurrent.activeChildNode,prevcurrent);
				transitionType = TransitionType.Deactive;
			}
			else
			{	// activeとdeactiveを呼ぶ。肩ずれ、兄弟他
				// Example: prev R/A/C and next R/B/D give ancestor R, deactiveList [A, C] and
				// activeList [B, D].
				StateNode ancestor = StateNodeUtil.LeastCommonAncestor( prevcurrent , nextcurrent );
				SetDeactive( ancestor.activeChildNode , prevcurrent );
				StateNode node = StateNodeUtil.GetNextDepth(ancestor,nextcurrent);
				SetActive( node , nextcurrent );
				transitionType = TransitionType.ActiveDeactive;
			}
		}
		/// <summary>
		/// The lists are reset to null, so activeList stays null for Deactive transitions,
		/// deactiveList for Active ones, and both for None.
		/// </summary>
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
		private void SetActive( StateNode first, StateNode last )
		{
			activeFirst = first;
			activeLast = last;
			activeList = new List<StateNode>();
			
			StateNode node = activeFirst;
			// Each step moves one level down toward last, so the loop ends only when last lies at
			// or under first.
			for(;;){
				activeList.Add(node);
				if( node == activeLast ){
					break;
				}
				node = StateNodeUtil.GetNextDepth(node,activeLast);
			}
		}
		private void SetDeactive( StateNode first, StateNode last ){
			deactiveFirst = first;
			deactiveLast = last;
			deactiveList = new List<StateNode>();
			
			StateNode node = deactiveFirst;
			for(;;){
				deactiveList.Add(node);
				if( node == deactiveLast ){
					break;
				}
				node = StateNodeUtil.GetNextDepth(node,deactiveLast);
			}
		}
		// propaty ---------------------------------
		public StateNode activeFirst{
			get;
			private set;
		}
		public StateNode activeLast{
			get;
			private set;
		}
		public StateNode deactiveFirst{
			get;
			private set;
		}
		public StateNode deactiveLast{
			get;
			private set;
		}
		public StateNode nextCurrent{
			get;
			private set;
		}
		public StateNode prevCurrent{
			get;
			private set;
		}
		public List<StateNode> deactiveList{
			get;
			private set;
		}
		public List<StateNode> activeList{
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

		// active---------------
		public int GetNextDepthActiveStateIndex( StateNode node )
		{
			// Returns the index of the next deeper node on the path, or -1 at the endpoint. It
			// asserts that node is on the path.
			int index = activeList.IndexOf(node);
			Log.Assert( index>=0, "activeTaskListにnodeが無い");
			if( index < activeList.Count-1 ){
				return index+1;
			}
			return -1;
		}
		public int GetNextDepthDeactiveStateIndex( StateNode node )
		{
			int index = deactiveList.IndexOf(node);
			Log.Assert( index>=0, "deactiveTaskListにnodeが無い");
			if( index < deactiveList.Count-1 ){
				return index+1;
			}
			return -1;
		}
		/// <summary>
		/// Example: with activeList [A, C], A gives C and C gives null.
		/// </summary>
		public StateNode GetNextDepthActiveState( StateNode node )
		{
			var n = GetNextDepthActiveStateIndex(node);
			return n >= 0 ? activeList[n] : null;
		}
		public StateNode GetNextDepthDeactiveState( StateNode node )
		{
			var n = GetNextDepthDeactiveStateIndex(node);
			return n >= 0 ? deactiveList[n] : null;
		}
	}
}
