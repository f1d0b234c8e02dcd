/*
 * Drives transitions of the state tree. CurrentTo turns a requested node into a
 * StateTransitionInfo, then calls the hooks of left, entered and newly current nodes in a fixed
 * order while updating each parent's activeChildNode and currentState. While a transition runs,
 * stateTransitionInfo is non-null, and a request made from inside a hook is stored and replayed
 * once the running transition finishes; only the latest such request is kept. onTransition fires
 * with true before the hooks and false after them, and onChangeCurrentState fires after the new
 * current state is set.
 */
using System;


namespace Prirerex
{
	public class StateRootNode : StateNode
	{
		// ctor ---------------------------------------------------------
		public StateRootNode(){
			// The root starts as its own current state, so the first transition is computed from
			// the root.
			UpdateCurrentState(this);
		}

		// event --------------------------------------------------------
		public event Action<StateNode> onChangeCurrentState;
		/// <summary>
		/// The flag is true when a transition starts and false when it ends.
		/// </summary>
		public event Action<bool,StateTransitionInfo> onTransition;

		// propaty ------------------------------------------------------
		public bool nowTransition{
			get{return stateTransitionInfo != null; }}
		public StateTransitionInfo stateTransitionInfo{
			get;
			private set;
		}
		public StateNode currentState{
			get;
			private set;
		}
		
		// parentを継いでいるものについて、nextcurrentに至るまでのノードをactivateしていく
		// 現在のものはdeactivateしていく
		private StateNode reserveNextCurrent;
		/// <summary>
		/// A later request made during the same transition overwrites an earlier pending one.
		/// </summary>
		private System.Object reserveNextParam;

		private void ReserveTo( StateNode nextcurrent, object param ){
			reserveNextCurrent = nextcurrent;
			reserveNextParam = param;
		}
		private void CurrentToReserve()
		{
			// The fields are cleared before CurrentTo runs, so a request made during the replayed
			// transition can be reserved anew and is not lost.
			var nextcurrent = reserveNextCurrent;
			var param = reserveNextParam;
			reserveNextCurrent = null;
			reserveNextParam = null;
			if( nextcurrent != null ){
				CurrentTo(nextcurrent,param);
			}
		}
		public void CurrentTo( StateNode nextcurrent, object param)
		{
			// The target must belong to the tree managed by this root.
			Log.Assert( nextcurrent.rootNode == this, "指定されたノードは管理されていない" );

			if( nowTransition )
			{
				ReserveTo(nextcurrent,param);
				return;
			}
			// Null means the resolved target equals currentState. In that case no hooks or events
			// run, and stateTransitionInfo stays null, so later requests run immediately.
			stateTransitionInfo = MakeStateTransitionInfo(nextcurrent,param);
			if( stateTransitionInfo == null ){
				return;
			}

			InvokeTransitionEvent( true , stateTransitionInfo );
			// Initialize picks the type from how the old and new current are related: a descendant
			// gives Active, an ancestor gives Deactive, and any other node gives ActiveDeactive.
			switch( stateTransitionInfo.transitionType )
			{
            case StateTransitionInfo.TransitionType.Active:
				ActiveSubTree();
				break;
            case StateTransitionInfo.TransitionType.Deactive:
				DeactiveSubTree();
				break;
            case StateTransitionInfo.TransitionType.ActiveDeactive:
				ActiveDeactiveSubTree();
				break;
			default:
				Log.Error("不明なタイプ type:{0}",stateTransitionInfo.transitionType);
				break;
			}
		}
		private StateTransitionInfo MakeStateTransitionInfo( StateNode nextcurrent, object param )
		{
			StateNode temp = null;
			int loopcount = 0;
			// One info object is reused, and each pass reinitializes it, so each forwarding hook
			// sees paths computed for the candidate it is asked about.
			StateTransitionInfo info = new StateTransitionInfo();
			while(true)
			{
				info.Initialize(currentState,nextcurrent,param);
				// Example: A returns B, then B returns B, so the target becomes B after one
				// redirect. More than twenty redirects trips the assertion.
				temp = nextcurrent.OnForwardCurrentTask(info);
				if( nextcurrent == temp || temp == null ){
					break;
				}
				nextcurrent = temp;
				
				++loopcount;
				Log.Assert( loopcount < 20 ,"ループ異常 loopcount:{0}", loopcount);
			}
			// Compares the redirected target, not the requested one, so a redirect back to the
			// current state cancels the transition.
			if( nextcurrent == currentState ){
				return null;
			}
			return info;
		}
		private void UpdateCurrentState( StateNode node )
		{
			if( currentState == node ){
				return;
			}
			currentState = node;
		}
		/// <summary>
		/// The old current is notified while the chain is still intact. Then entered nodes get
		/// OnActive top-down, and CallSwitched links each one into its parent.
		/// </summary>
		private void ActiveSubTree()
		{
			Log.Assert( stateTransitionInfo.activeFirst != null );
			CallLeaveCurrent();
			CallActive();
			CallSwitched();

			UpdateCurrentState( stateTransitionInfo.nextCurrent );
			CallEnterCurrent();
			InvokeChangeCurrentState();

			// Post-condition: currentState matches the node reached by walking the active chain
			// from the root.
			Log.Assert( currentState == StateNodeUtil.GetCurrent(this),"currentNode:{0} c:{1}", StateNodeUtil.GetFullPath(currentState), StateNodeUtil.GetCurrent(this));
			InvokeTransitionEvent( false , stateTransitionInfo );
			stateTransitionInfo = null;

			// The replay runs after stateTransitionInfo is cleared, so the reserved request starts
			// as a fresh transition instead of being reserved again.
			CurrentToReserve();
		}
		private void DeactiveSubTree()
		{
			Log.Assert( stateTransitionInfo.deactiveFirst != null );
			CallLeaveCurrent();

			CallDeactive();
			// currentState is null while OnExit hooks run.
			UpdateCurrentState( null );
			CallExit();

			UpdateCurrentState( stateTransitionInfo.nextCurrent );
			CallEnterCurrent();
			InvokeChangeCurrentState();

			InvokeTransitionEvent( false , stateTransitionInfo );
			Log.Assert( currentState == StateNodeUtil.GetCurrent(this),"currentNode:{0} c:{1}", StateNodeUtil.GetFullPath(currentState), StateNodeUtil.GetCurrent(this));
			stateTransitionInfo = null;

			CurrentToReserve();
		}
		private void ActiveDeactiveSubTree()
		{
			// deactiveはprevCurrentかいずれかの祖先
			// activeは先祖のみ = deactiveのままなら祖先
			// active+deactiveは兄弟か、肩ずれ

			CallLeaveCurrent();

			// OnDeactive and OnActive run before any links change. Exits must clear the common
			// ancestor's activeChildNode before CallSwitched sets it to the new branch; in the
			// other order the exit would erase the new link.
			CallDeactive();
			CallActive();
			UpdateCurrentState( null );
			CallExit();
			CallSwitched();

			UpdateCurrentState( stateTransitionInfo.nextCurrent );
			CallEnterCurrent();
			InvokeChangeCurrentState();

			InvokeTransitionEvent( false , stateTransitionInfo );
			Log.Assert( currentState == StateNodeUtil.GetCurrent(this),"currentNode:{0} c:{1}", StateNodeUtil.GetFullPath(currentState), StateNodeUtil.GetCurrent(this));
			stateTransitionInfo = null;

			CurrentToReserve();
		}

		private void CallActive()
		{
			// Asserts that the first entered node is not the root, is not already active, and that
			// activeLast lies at or under activeFirst.
			Log.Assert( StateNodeUtil.IsRoot(stateTransitionInfo.activeFirst)==false );
			Log.Assert( StateNodeUtil.IsActive(stateTransitionInfo.activeFirst)==false );
			Log.Assert( stateTransitionInfo.activeFirst == stateTransitionInfo.activeLast || StateNodeUtil.Contains(stateTransitionInfo.activeFirst,stateTransitionInfo.activeLast) );
			foreach( var s in stateTransitionInfo.activeList ){
				s.OnActive(stateTransitionInfo);
			}
		}
		private void CallEnterCurrent()
		{
			stateTransitionInfo.nextCurrent.OnEnterCurrent(stateTransitionInfo);
		}
		private void CallLeaveCurrent()
		{
			stateTransitionInfo.prevCurrent.OnLeaveCurrent(stateTransitionInfo);
		}
		private void CallSwitched()
		{
			// activeList runs top-down, so each parent is linked before its child. By the end, the
			// chain from the root reaches nextCurrent.
			foreach( var s in stateTransitionInfo.activeList ){
				s.parentNode.activeChildNode = s;
				s.OnSwitched(stateTransitionInfo);
			}
		}
		private void CallDeactive()
		{
			// deactiveList is stored top-down. Reversing it makes OnDeactive run deepest-first,
			// and the second Reverse restores the stored order for later readers of the info.
			stateTransitionInfo.deactiveList.Reverse();
			foreach( var s in stateTransitionInfo.deactiveList ){
				s.OnDeactive(stateTransitionInfo);
			}
			stateTransitionInfo.deactiveList.Reverse();
		}
		private void CallExit()
		{
			stateTransitionInfo.deactiveList.Reverse();
			foreach( var s in stateTransitionInfo.deactiveList ){
				// Links are cleared deepest-first. The last one cleared is the link from the pivot
				// node into the branch being left.
				s.parentNode.activeChildNode = null;
				s.OnExit(stateTransitionInfo);
			}
			stateTransitionInfo.deactiveList.Reverse();
		}
		private void InvokeTransitionEvent( bool flg , StateTransitionInfo info )
		{
			if( onTransition != null )
			{
				onTransition.Invoke( flg , info );
			}
		}
		private void InvokeChangeCurrentState()
		{
			if( onChangeCurrentState != null ){
				onChangeCurrentState.Invoke(currentState);
			}
		}
	}
}
