/*
 * Enumerates the nodes under a TaskNode breadth first, using a linked list as a queue of nodes
 * still to visit.
 */
using System.Collections;
using System.Collections.Generic;

namespace Prirerex
{
	// 幅優先全検索
	public class TaskTreeBFS : IEnumerable<TaskNode>
	{	
		private LinkedList<TaskNode> nodeList;
		private TaskNode startParent;
		private bool getParentFlg;	// trueの場合はparentを、falseの場合はその後のノードを渡してくる

		// ctor ---------------------
		public TaskTreeBFS( TaskNode parent, bool getparent )
		{
			this.nodeList = new LinkedList<TaskNode>();
			this.startParent = parent;
			this.getParentFlg = getparent;
		}

		// API ---------------------
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		
		public System.Collections.Generic.IEnumerator<TaskNode> GetEnumerator()
		{
			// 一番最初にparent
			if( getParentFlg ){
				nodeList.AddFirst( startParent );
			}else{
				AddChildren(startParent);
			}
			
			while( nodeList.Count > 0 )
			{
				var node = nodeList.First.Value;
				nodeList.RemoveFirst();
				yield return node;
				// A node's children are queued only when enumeration resumes after it was yielded.
				// Example: A with children B and C, and D under B, gives A, B, C, D, or B, C, D
				// when getParentFlg is false.
				AddChildren(node);
			}
		}
		
		private void AddChildren( TaskNode node )
		{
			for(int i=0;i<node.childNodeList.nodeCount;++i)
			{
				nodeList.AddLast( node.childNodeList[i] );
			}
		}
	}
}
