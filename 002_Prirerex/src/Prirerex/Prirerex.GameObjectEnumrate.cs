/*
 * Walks a transform hierarchy in preorder without recursion. An explicit stack holds each
 * transform and the index of its next child. The callback answers Push to descend into a child,
 * NoPush to skip its children, or Break to end the walk.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prirerex
{
	public class GameObjectEnumrate
	{
		public delegate Status NodePreorderEnumrate(GameObject obj);
		[System.Serializable] public enum Status
		{
			Break,
			NoPush,
			Push,
		}

		private class Node
		{
			public Transform			transform;
			public int					childIndex;

			public Node(Transform t)
			{
				transform = t;
				childIndex = 0;
			}
		}

		private List<Node>				nodeStack;

		public GameObjectEnumrate()
		{
			nodeStack = new List<Node>();
		}


		public void Preorder(GameObject root, bool traverseroot, NodePreorderEnumrate traverse)
		{
			// The stack belongs to the instance, so calling Preorder again from inside the
			// callback is rejected.
			Log.Assert(nodeStack.Count == 0, "すでに列挙中");

			Status st;
			if(traverseroot)
			{
				st = traverse(root);
				// A root answered with NoPush or Break ends the walk with nothing below it
				// visited.
				if(st == Status.Break || st == Status.NoPush)
				{
					return;
				}
			}
			nodeStack.Add(new Node(root.transform));
			while(nodeStack.Count != 0)
			{
				var node = nodeStack[nodeStack.Count - 1];
				if(node.childIndex >= node.transform.childCount)
				{
					nodeStack.RemoveAt(nodeStack.Count - 1);
					continue;
				}
				// The index advances before the visit, so when the walk returns to this node it
				// continues with the next sibling.
				var child_transform = node.transform.GetChild(node.childIndex++);
				st = traverse(child_transform.gameObject);
				if(st == Status.Push)
				{
					nodeStack.Add(new Node(child_transform));
				}
				else
				if(st == Status.NoPush)
				{
					continue;
				}
				else
				if(st == Status.Break)
				{
					// Emptied so the instance can be reused for another walk.
					nodeStack.Clear();
					break;
				}
			}
		}
	}
}
