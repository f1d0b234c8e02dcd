/*
 * Mirrors the state tree for task nodes. TaskNode keeps parent and child links and virtual hooks,
 * TaskNodeList holds children in insertion order and finds the first one assignable to a type, and
 * TaskNodeUtil walks parent links for root, depth, ancestry, common-ancestor and search queries.
 * Unlike StateNode, the default Ready, Opening, Closing and Leave hooks set completion flags
 * through the matching End methods, which assert that the root has a transition in progress;
 * ResetEndFlg clears all four. SetCurrent passes the node to the TaskRootNode found by climbing
 * parent links.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prirerex
{
	public class TaskNode
	{
		#region ctor
		public TaskNode()
		{
			// All four completion flags start false.
			ResetEndFlg();
			childNodeList = new TaskNodeList();
		}
		#endregion

		#region parent-child
		public void AddChildNode( TaskNode node )
		{
			// A node may have only one parent. Setting parentNode here is what the upward walks in
			// TaskNodeUtil rely on.
			Log.Assert( node.parentNode == null, "すでに他のノードに接続済みのノードを追加しようとしている" );
			node.parentNode = this;
			childNodeList.Add( node );
		}
		/// <summary>
		/// Walks parent links on every access and asserts that the top node is a TaskRootNode.
		/// </summary>
		public TaskRootNode rootNode {
			get{return TaskNodeUtil.GetRoot(this);}
		}
		/// 親ノードが無い場合はnullが帰る
		public TaskNode parentNode {
			get;
			private set;
		}
		/// 子供のリストが帰ってくる
		public TaskNodeList childNodeList {
			get;
			private set;
		}

		/// 親が指定された型ならそのまま返す
		public T GetParent<T>( bool force = true ) where T : TaskNode
		{
			T result = parentNode as T;
			if( force && result == null ){
				Log.Error("親ノードを{0}にキャストできません",typeof(T));
			}
			return result;
		}

		public T GetChild<T>( bool force = true ) where T : TaskNode
		{
			// Returns the first child assignable to T, including subclasses. With force true a
			// miss is logged.
			return childNodeList.GetTask<T>(force);
		}

		/// parentのchildを、forceの件に従って、取得し、returnする
		public T GetSibling<T>( bool force = true ) where T : TaskNode
		{
			T result = null;
			if( parentNode != null ){
				// The parent's children include this node, so this node itself can be returned.
				result = parentNode.childNodeList.GetTask<T>(force);
			}else{
				if( force ){
					Log.Error("parentがnull");
				}
			}
			return result;
		}

		/// 指定された状態以降（自分を含まない）を幅優先で検索し、最初に見つけた指定された状態を返す
		public T FindChild<T>( bool force = true ) where T : TaskNode
		{
			// The search starts at the children, and the shallowest match is found first.
			TaskNode result = TaskNodeUtil.FindChild(typeof(T),this);
			
			if( result == null && force ){
				Log.Error("{0}に対応するノードがみつからない",typeof(T).Name);
				return null;
			}
			return result as T;
		}

		/// 指定された状態以前（自分を含まない）を検索し、最初に見つけた指定された状態を返す
		public T FindParent<T>( bool force = true ) where T : TaskNode
		{
			// Returns the nearest matching ancestor, whether active or not.
			TaskNode result = TaskNodeUtil.FindParent(typeof(T),this);
			
			if( result == null && force ){
				Log.Error("{0}に対応する親ノードがみつからない",typeof(T).Name);
				return null;
			}
			return result as T;
		}
		#endregion

		
		public void SetCurrent( object param = null )
		{	
			rootNode.CurrentTo(this,param);
		}

		#region event
		/// currentからnextcurrentのツリーにより遷移が可能かどうかを調べます。
		/// 遷移確定後、currentが変化した場合にnextcurrentの値が引数に渡されて呼ばれます。
		/// この関数からの戻り値がnextcurrentとなり、その値が再度引数に渡されて呼ばれます。
		/// currentと戻り値のノードが同じなら、遷移が成功したとみなして、
		/// currentと戻り値ノードから親ノードに至るまでのコールが順次呼ばれます。
		/// 戻り値にnullを返した場合、遷移は失敗したとみなし、
		/// 何も処理は行いません。
		virtual public TaskNode OnForwardCurrentTask( TaskTransitionInfo info )
		{
			return null;
		}
		
		virtual public void OnActive( TaskTransitionInfo info ){}
		
		/// <summary>
		/// The default marks ready at once. An override that calls neither base nor ReadyEnd leaves
		/// readyEnd false.
		/// </summary>
		virtual public void OnReady( TaskTransitionInfo info ){
			ReadyEnd();
		}
		
		virtual public void OnOpening( TaskTransitionInfo info ){
			OpeningEnd();
		}
		
		virtual public void OnSwitched( TaskTransitionInfo info ){}
		
		virtual public void OnDeactive( TaskTransitionInfo info ){}
		
		/// <summary>
		/// The default marks closing as finished at once. An override that skips ClosingEnd leaves
		/// closingEnd false.
		/// </summary>
		virtual public void OnClosing( TaskTransitionInfo info ){
			ClosingEnd();
		}
		
		virtual public void OnLeave( TaskTransitionInfo info ){
			LeaveEnd();
		}
		
		virtual public void OnExit( TaskTransitionInfo info ){}
		
		virtual public void OnEnterCurrent( TaskTransitionInfo info ){}
		
		virtual public void OnLeaveCurrent( TaskTransitionInfo info ){}
		
		//Ｘボタンでのタスクアプリ終了の時,exitを呼びます
		virtual public void OnQuit( TaskTransitionInfo info )
		{
			// The default runs the exit hook, so an OnExit override also handles quit unless
			// OnQuit is overridden.
			OnExit( info );
		}
		#endregion

		// その関数がcallback中に呼び出されることを保証させる
		#region AssertFlg for Opening/Closing
		/// 全ての遷移が「始まる」つど、呼ばれていないかフラグがリセットされます
		/// Openingの最後の行で呼ぶ。
		public void OpeningEnd(){
			// Valid only while the root reports a transition in progress. The flag stays set until
			// ResetEndFlg clears it.
			Log.Assert(rootNode.taskTransitionInfo != null, "OpeningEndのタイミングが異常");
			openingEnd = true;
		}
		public void ClosingEnd(){
			Log.Assert(rootNode.taskTransitionInfo != null, "ClosingEndのタイミングが異常");
			closingEnd = true;
		}
		public void ReadyEnd(){
			Log.Assert(rootNode.taskTransitionInfo != null, "ReadyEndのタイミングが異常");
			readyEnd = true;
		}
		public void LeaveEnd(){
			Log.Assert(rootNode.taskTransitionInfo != null, "LeaveEndのタイミングが異常");
			leaveEnd = true;
		}
		public void ResetEndFlg(){
			openingEnd = false;
			closingEnd = false;
			readyEnd = false;
			leaveEnd = false;
		}
		public bool openingEnd{get;private set;}
		public bool closingEnd{get;private set;}
		public bool readyEnd{get;private set;}
		public bool leaveEnd{get;private set;}
		#endregion

		public override string ToString()
		{
			return "[" + GetType().ToString() + "]";
		}
	}

	public class TaskNodeList {
		private List<TaskNode> nodeList;

		public TaskNodeList(){
			nodeList = new List<TaskNode>();
		}
		public int nodeCount{
			get{return nodeList.Count;}
		}
		
		public TaskNode this[int n]{
			get{return nodeList[n];}
		}

		public void Add( TaskNode node ){
			// Duplicates are detected by reference.
			Log.Assert(Exists(node)==false,"すでに追加されている");
			nodeList.Add(node);
		}
		public bool Exists( TaskNode node ){
			return nodeList.Exists( (_node)=>{return _node == node;});
		}


		public T GetTask<T>( bool force = true ) where T : TaskNode{
			// With force true a miss is logged twice: once by GetTaskFromType and once here.
			T result = GetTaskFromType(typeof(T),force) as T;
			if( force && result == null ){
				Log.Error("T:{0}",typeof(T).FullName);
			}
			return result;
		}
		public TaskNode GetTaskFromType( Type type, bool force = true )
		{
			foreach( var node in nodeList ){
				// Derived types match, so asking for a base type returns the first child of any
				// subclass.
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

	public static class TaskNodeUtil
	{
		static TaskNodeUtil(){
		}

		// 一番外側まで調べてそこからrootまで調べる
		public static TaskRootNode GetRoot( TaskNode node )
		{
			if( node==null ){
				return null;
			}
			// Stops on the node whose parent is null. The cast below yields null if that node is
			// not a TaskRootNode.
			for(;node!=null;node=node.parentNode){
				if( node.parentNode == null ){
					break;
				}
			}
			TaskRootNode root = node as TaskRootNode;
			Log.Assert(root != null, "ルートがTaskRootNodeではない");
			return root;
		}
		
		public static bool Contains( TaskNode parent , TaskNode node )
		{
			Log.Assert(parent != null);
			Log.Assert(node != null);
			// Tests strict ancestry, so a node equal to parent gives false.
			for(;node.parentNode!=null;node=node.parentNode)
			{
				if( node.parentNode == parent ){
					return true;
				}
			}
			return false;
		}
		
		// とりあえず一番深い先祖もとめに行く
		public static TaskNode LeastCommonAncestor( TaskNode n1, TaskNode n2 )
		{
			// Example: n1 at depth 2 and n2 at depth 4. n2 climbs two levels, then both climb
			// together until they are the same node.
			Log.Assert( GetRoot(n1) == GetRoot(n2) );
			
			int d1 = TaskNodeUtil.Depth(n1);
			int d2 = TaskNodeUtil.Depth(n2);
			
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
		
		public static int Depth( TaskNode node )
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
		
		public static bool IsRoot( TaskNode node )
		{
			return node.parentNode == null;
		}
		
		// parentの子供で、nodeか、その先祖のいずれかを返す
		public static TaskNode GetNextDepth( TaskNode parent , TaskNode node , bool force = true )
		{
			for(int i=0;i<parent.childNodeList.nodeCount;++i)
			{
				// Steps one level down the path from parent toward node. It returns null if node
				// is outside that subtree.
				if( parent.childNodeList[i]==node || Contains(parent.childNodeList[i],node) ){
					return parent.childNodeList[i];
				}
			}
			if( force ){
				Log.Error("Failrue");
			}
			return null;
		}


		public static string GetFullPath( TaskNode node )
		{
			if( node == null ){
				return "[null]";
			}
			
			string result = string.Empty;
			for(;node!=null;node=node.parentNode)
			{
				// Prepends each level so the path reads root-first.
				result = "/" + node.ToString() + result;
			}
			
			return result;
		}

		// 幅優先で検索する
		public static TaskNode FindChild( Type t, TaskNode parent )
		{
			// Breadth-first order returns the shallowest match, and at equal depth the earlier
			// child wins.
			TaskTreeBFS list = new TaskTreeBFS(parent,false);
			foreach( var node in list ){
				if( t.IsAssignableFrom( node.GetType() ) ){
					return node;
				}
			}
			return null;
		}

		// 見つからなかったらnull、非activeなノードも含む
		public static TaskNode FindParent( Type t, TaskNode node )
		{
			// Starts from the parent, so the node itself is never returned.
			for(;node!=null && node.parentNode!=null;node=node.parentNode){
				if( t.IsAssignableFrom( node.parentNode.GetType() ) ){
					return node.parentNode;
				}
			}
			return null;
		}
	}
}
