/*
 * Builds and ticks behaviour trees. The builder keeps a stack of open composite nodes: each opener
 * adds its new node as a child of the node on top and then pushes it, leaves (Condition, Do,
 * Splice) are appended to the top node, and End pops. A leaf therefore needs an open composite,
 * and every opener needs its own End. Build returns the node popped last, which is null before any
 * End. The tree is ticked by calling Update on the root with a BTState carrying the frame's delta
 * time and the enemy.
 */
using System;
using System.Collections.Generic;

public enum BTStatus { Success, Failure, Running }

public class BTState
{
    public float deltaTime;
    public Enemy enemy;
}

public interface IBTNode
{
    BTStatus Update(BTState state);
}

// Builds a behaviour tree: Sequence/Selector/Parallel/Invert open a node that End closes. Nodes keep no
// state between ticks, so one tree serves every enemy through the BTState it is given.
public class BTBuilder
{
    private class ActionNode : IBTNode
    {
        public Func<BTState, BTStatus> fn;

        public BTStatus Update(BTState state)
        {
            return fn(state);
        }
    }

    private class ParentNode : IBTNode
    {
        public enum Kind { Sequence, Selector, Parallel, Invert }

        public Kind kind;
        public List<IBTNode> children = new List<IBTNode>();

        public BTStatus Update(BTState state)
        {
            switch (kind) {
                case Kind.Sequence:
                    // Children tick in order, and the first result other than Success (Failure or
                    // Running) is returned at once, so later children wait. No index is kept, so
                    // the next tick starts again at the first child. An empty sequence succeeds.
                    foreach (var child in children) {
                        var status = child.Update(state);
                        if (status != BTStatus.Success) return status;
                    }
                    return BTStatus.Success;
                case Kind.Selector:
                    // This mirrors Sequence: the first result other than Failure wins. If every
                    // child fails, or there are no children, the result is Failure.
                    foreach (var child in children) {
                        var status = child.Update(state);
                        if (status != BTStatus.Failure) return status;
                    }
                    return BTStatus.Failure;
                case Kind.Invert: {
                    // Only the first child is ticked, so the node needs at least one child;
                    // Running passes through unchanged.
                    var status = children[0].Update(state);
                    return status == BTStatus.Success ? BTStatus.Failure : status == BTStatus.Failure ? BTStatus.Success : status;
                }
                default: {
                    // Every child ticks each time. Any Failure fails the node, all Success
                    // succeeds it, and otherwise the result is Running: Success, Running, Success
                    // gives Running; Success, Failure, Running gives Failure. With no children the
                    // result is Success.
                    int failed = 0, succeeded = 0;
                    foreach (var child in children) {
                        var status = child.Update(state);
                        if (status == BTStatus.Failure) failed++;
                        if (status == BTStatus.Success) succeeded++;
                    }
                    return failed > 0 ? BTStatus.Failure : succeeded == children.Count ? BTStatus.Success : BTStatus.Running;
                }
            }
        }
    }

    private Stack<ParentNode> m_Open = new Stack<ParentNode>();
    private IBTNode m_Root;

    public BTBuilder Sequence() { return Open(ParentNode.Kind.Sequence); }

    public BTBuilder Selector() { return Open(ParentNode.Kind.Selector); }

    public BTBuilder Parallel() { return Open(ParentNode.Kind.Parallel); }

    public BTBuilder Invert() { return Open(ParentNode.Kind.Invert); }

    public BTBuilder Condition(string name, Func<BTState, bool> fn)
    {
        // name is not kept by the node; true maps to Success and false to Failure.
        return Add(new ActionNode { fn = state => fn(state) ? BTStatus.Success : BTStatus.Failure });
    }

    public BTBuilder Do(string name, Func<BTState, BTStatus> fn)
    {
        return Add(new ActionNode { fn = fn });
    }

    public BTBuilder Splice(IBTNode subtree)
    {
        return Add(subtree);
    }

    public BTBuilder End()
    {
        // Each End records the node it closes, so after the outermost End the root is the whole
        // tree.
        m_Root = m_Open.Pop();
        return this;
    }

    public IBTNode Build()
    {
        return m_Root;
    }

    private BTBuilder Open(ParentNode.Kind kind)
    {
        var node = new ParentNode { kind = kind };
        if (m_Open.Count > 0) m_Open.Peek().children.Add(node);
        m_Open.Push(node);
        return this;
    }

    private BTBuilder Add(IBTNode node)
    {
        m_Open.Peek().children.Add(node);
        return this;
    }
}
