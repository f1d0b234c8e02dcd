/*
 * Builds a tree of state nodes in which each parent remembers one active child, so the chain of
 * active children from the root marks the current state. StateNode holds the parent link, the
 * child list and the virtual hooks that a transition calls. StateNodeList keeps children in
 * insertion order and finds the first one assignable to a type. StateNodeUtil walks parent links
 * to answer root, depth, ancestry, common-ancestor and search questions. SetCurrent hands a node
 * to the root found by climbing parents, and that root runs the hooks, so children must be linked
 * with AddChildNode before any of this gives useful results.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace Prirerex
{
	public class StateNode
	{
		#region ctor
		public StateNode()
		{
			childNodeList = new StateNodeList();
		}
		#endregion


		#region parent-child
		public void AddChildNode( StateNode node )
		{
			// A node may have only one parent. Setting parentNode here is what every upward walk
			// in StateNodeUtil relies on, so children need to be linked through this method and
			// not only added to the list.
			Log.Assert( node.parentNode == null, "すでに他のノードに接続済みのノードを追加しようとしている" );
			node.parentNode = this;
			childNodeList.Add( node );
		}

		public void ClearAllChildNode() {
			// Detaches every child so each can be re-added elsewhere, and drops activeChildNode so
			// no active chain points into the removed nodes. The children's own subtrees stay
			// intact.
			for( int i=0; i<childNodeList.nodeCount; ++i ){
				childNodeList[i].parentNode = null;
			}
			activeChildNode = null;
			childNodeList.Clear();
		}

		/// <summary>
		/// The root sets this in CallSwitched and clears it in CallExit. Following it down from the
		/// root ends at the current state.
		/// </summary>
		public StateNode activeChildNode {
			get;
			set;
		}

		/// <summary>
		/// Computed by walking parent links on every access, so the cost grows with depth.
		/// </summary>
		public StateRootNode rootNode {
			get{return StateNodeUtil.GetRoot(this);}
		}

		public StateNode parentNode {
			get;
			private set;
		}
		public StateNodeList childNodeList {
			get;
			private set;
		}

		/// <summary>
		/// True when every ancestor's activeChildNode points along the path to this node. The root
		/// always counts as active.
		/// </summary>
		public bool isActive {
			get{return StateNodeUtil.IsActive(this);}
		}

		/// <summary>
		/// With force true, a missing or differently typed parent is logged as an error and null is
		/// still returned. With force false the null is returned silently.
		/// </summary>
		public T GetParent<T>( bool force = true ) where T : StateNode
		{
			T result = parentNode as T;
			if( force && result == null ){
				Log.Error("親ノードを{0}にキャストできません",typeof(T));
			}
			return result;
		}

		public T GetChild<T>( bool force = true ) where T : StateNode
		{
			return childNodeList.GetState<T>(force);
		}

		/// <summary>
		/// Searches the parent's children, which include this node, so asking for this node's own
		/// type can return this node itself if it is the first match.
		/// </summary>
		public T GetSibling<T>( bool force = true ) where T : StateNode
		{
			T result = null;
			if( parentNode != null ){
				result = parentNode.childNodeList.GetState<T>(force);
			}else{
				if( force ){
					Log.Error("parentがnull");
				}
			}
			return result;
		}

		/// 指定された状態以降（自分を含まない）を幅優先で検索し、最初に見つけた指定された状態を返す
		public T FindChild<T>( bool force = true ) where T : StateNode
		{
			// The search starts at the children, not at this node, because the breadth-first walk
			// is built with getparent false.
			StateNode result = StateNodeUtil.FindChild(typeof(T),this);
			
			if( result == null && force ){
				Log.Error("{0}に対応するノードがみつからない",typeof(T).Name);
				return null;
			}
			return result as T;
		}

		/// 指定された状態以前（自分を含まない）を検索し、最初に見つけた指定された状態を返す
		public T FindParent<T>( bool force = true ) where T : StateNode
		{
			// Climbs from the parent upward, so the nearest matching ancestor wins, whether active
			// or not.
			StateNode result = StateNodeUtil.FindParent(typeof(T),this);

			if( result == null && force ){
				Log.Error("{0}に対応する親ノードがみつからない",typeof(T).Name);
				return null;
			}
			return result as T;
		}
		#endregion

		/// <summary>
		/// The root decides the outcome. It may redirect through OnForwardCurrentTask, ignore the
		/// request if the target resolves to the current state, or defer it while another
		/// transition is running.
		/// </summary>
		public void SetCurrent( object param = null )
		{
			rootNode.CurrentTo(this,param);
		}

		/// <summary>
		/// Returning another node redirects the transition to that node, and the root asks the new
		/// node again. Returning null or this node keeps this node as the target.
		/// </summary>
		virtual public StateNode OnForwardCurrentTask( StateTransitionInfo info )
		{
			return null;
		}

		/// <summary>
		/// Call order per transition: OnActive top-down on entered nodes, then OnSwitched once each
		/// parent links the node. OnDeactive and OnExit run deepest-first on left nodes.
		/// </summary>
		virtual public void OnActive( StateTransitionInfo info ){}
		virtual public void OnSwitched( StateTransitionInfo info ){}
		virtual public void OnDeactive( StateTransitionInfo info ){}

		virtual public void OnExit( StateTransitionInfo info ){}

		/// <summary>
		/// Called only on the node that has just become current, after the active chain is updated.
		/// OnLeaveCurrent runs on the previous current before anything changes.
		/// </summary>
		virtual public void OnEnterCurrent( StateTransitionInfo info ){}

		virtual public void OnLeaveCurrent( StateTransitionInfo info ){}

		#region debug
        public override string ToString()
		{
			// Gives the bracketed full type name, which GetFullPath joins with slashes.
			return "[" + GetType().ToString() + "]";
		}
		#endregion
	}

	public class StateNodeList
	{
		/// <summary>
		/// Insertion order decides which child wins when several match a type.
		/// </summary>
		private List<StateNode> nodeList;

		public StateNodeList(){
			nodeList = new List<StateNode>();
		}
		public int nodeCount{
			get{return nodeList.Count;}
		}

		public StateNode this[int n]{
			get{return nodeList[n];}
		}
		public void Clear() {
			nodeList.Clear();
		}

		public void Add( StateNode node )
		{
			// Duplicates are detected by reference.
			Log.Assert(Exists(node)==false,"すでに追加されている");
			nodeList.Add(node);
		}
		public bool Exists( StateNode node ){
			return nodeList.Exists( (_node)=>{return _node == node;});
		}

		/// <summary>
		/// With force true a miss is logged twice: once by GetStateFromType and once here.
		/// </summary>
		public T GetState<T>( bool force = true ) where T : StateNode{
			T result = GetStateFromType(typeof(T),force) as T;
			if( force && result == null ){
				Log.Error("T:{0}",typeof(T).FullName);
			}
			return result;
		}
		public StateNode GetStateFromType( Type type, bool force = true )
		{
			foreach( var node in nodeList ){
				// IsAssignableFrom lets derived types match, so asking for a base type returns the
				// first child of any subclass.
				if( type.IsAssignableFrom(node.GetType()) ){
					return node;
				}
			}
			if( force ){
				Log.Error("type:{0}",type.FullName);
			}
			return null;
		}
	}

	// 一部から見た全体状態
	public static class StateNodeUtil
	{
		static StateNodeUtil(){
		}
		/// <summary>
		/// Returns null for null input. Otherwise it climbs to the topmost node and asserts that
		/// node is a StateRootNode; the cast yields null if it is not.
		/// </summary>
		public static StateRootNode GetRoot( StateNode node )
		{
			if( node==null ){
				return null;
			}
			// Stops on the node whose parent is null, leaving node pointing at the top of the
			// tree.
			for(;node!=null;node=node.parentNode){
				if( node.parentNode == null ){
					break;
				}
			}
			StateRootNode root = node as StateRootNode;
			Log.Assert(root != null, "ルートがTaskRootNodeではない");
			return root;
		}
		public static StateNode GetCurrent( StateNode node )
		{
			Log.Assert( IsActive(node), "nodeがactiveでない");
			// Follows activeChildNode down until a node has none; that node is the current state.
			for(;node.activeChildNode!=null;node=node.activeChildNode){}
			return node;
		}

		// 現在のアクティブツリーに繋がっているかどうか調べる
		public static bool IsActive( StateNode node )
		{
			Log.Assert(node != null);
			
			if( IsRoot(node) ){
				return true;
			}
			
			// Example with root R, child A and grandchild B: B is active only if A.activeChildNode
			// is B and R.activeChildNode is A.
			for(;node.parentNode!=null;node=node.parentNode)
			{
				if( node.parentNode.activeChildNode != node )
				{
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Tests strict ancestry, so it returns false when node equals parent. Callers such as
		/// GetNextDepth test equality separately.
		/// </summary>
		public static bool Contains( StateNode parent , StateNode node )
		{
			Log.Assert(parent != null);
			Log.Assert(node != null);
			for(;node.parentNode!=null;node=node.parentNode)
			{
				if( node.parentNode == parent ){
					return true;
				}
			}
			return false;
		}

		
		/// <summary>
		/// Example: n1 at depth 3 and n2 at depth 1. n1 climbs two levels, then both climb together
		/// until they meet; with a shared root they meet at the root at the latest.
		/// </summary>
		public static StateNode LeastCommonAncestor( StateNode n1, StateNode n2 )
		{
			Log.Assert( GetRoot(n1) == GetRoot(n2) );

			int d1 = StateNodeUtil.Depth(n1);
			int d2 = StateNodeUtil.Depth(n2);
			
			// 深さの低い方を親にしていく
			for( ; d1<d2; --d2){
				n2 = n2.parentNode;
			}
			for( ; d2<d1; --d1){
				n1 = n1.parentNode;
			}
			// あとはこの深さで同じものが見つかるまでさかのぼっていく
			for(; n1 != n2 ; n1 = n1.parentNode, n2 = n2.parentNode){}
			
			return n1;
		}

		public static int Depth( StateNode node )
		{
			Log.Assert(node != null);
			int depth = 0;
			
			// rootはdepthが0
			while( node.parentNode != null ){
				node = node.parentNode;
				++depth;
			}
			return depth;
		}

		public static bool IsRoot( StateNode node )
		{
			return node.parentNode == null;
		}
		
		// parentの子供で、nodeか、その先祖のいずれかを返す
		public static StateNode GetNextDepth( StateNode parent , StateNode node , bool force = true )
		{
			// Steps one level down the path from parent toward node. If node is outside parent's
			// subtree, it returns null, and with force true also logs an error.
			for( int i=0; i<parent.childNodeList.nodeCount; ++i ){
				if( parent.childNodeList[i]==node || Contains(parent.childNodeList[i],node) ){
					return parent.childNodeList[i];
				}
			}
			if( force ){
				Log.Error("Failrue");
			}
			return null;
		}

		public static string GetFullPath( StateNode node )
		{
			if( node == null ){
				return "[null]";
			}
			
			string result = string.Empty;
			for(;node!=null;node=node.parentNode)
			{
				// Prepends each level so the result reads root-first, e.g.
				// "/[RootType]/[ChildType]".
				result = "/" + node.ToString() + result;
			}
			
			return result;
		}

		// 幅優先で検索する
		public static StateNode FindChild( Type t, StateNode parent )
		{
			// Breadth-first order returns the shallowest match. At equal depth, the earlier child
			// in insertion order wins.
			StateTreeBFS list = new StateTreeBFS(parent,false);
			foreach( var node in list ){
				if( t.IsAssignableFrom( node.GetType() ) ){
					return node;
				}
			}
			return null;
		}

		// 見つからなかったらnull、非activeなノードも含む
		public static StateNode FindParent( Type t, StateNode node )
		{
			// Starts from the node's parent, so the node itself is never returned.
			for(;node!=null && node.parentNode!=null;node=node.parentNode){
				if( t.IsAssignableFrom( node.parentNode.GetType() ) ){
					return node.parentNode;
				}
			}
			return null;
		}
	}
}
