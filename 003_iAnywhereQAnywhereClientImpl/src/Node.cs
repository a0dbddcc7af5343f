/*
 * Defines the expression tree that the parser builds and the unparsers walk. Every node carries a
 * NodeType tag fixed at construction, which the unparser switches on before casting to the
 * concrete class. The bases UnaryNode, BinaryNode, TrinaryNode and MultiNode hold one, two, three
 * or an array of children, and the concrete classes only choose the tag and name the children.
 * Nodes expose no setters, so a tree is fixed once built.
 */
namespace iAnywhere.QAnywhere.ClientImpl
{
	internal class Node
	{
		protected Node(NodeType nodeType) {
			_nodeType = nodeType;
		}

		public NodeType Type {
			get { return _nodeType;}
		}

		protected NodeType _nodeType;
	}

	internal class UnaryNode : Node
	{
		protected Node _node;

		protected UnaryNode(NodeType nodeType, Node node) : base(nodeType) {
			_node = node;
		}

		public Node NodeObj {
			get {return _node;}
		}
	}

	internal class BinaryNode : Node
	{
		protected Node _lnode;
		protected Node _rnode;

		protected BinaryNode(NodeType nodeType, Node lnode, Node rnode) : base(nodeType) {
			_lnode = lnode;
			_rnode = rnode;
		}

		public Node LNode {
			get { return _lnode;}
		}

		public Node RNode {
			get { return _rnode;}
		}
	}

	internal class TrinaryNode : Node
	{
		protected Node _lnode;
		protected Node _mnode;
		protected Node _rnode;

		protected TrinaryNode(NodeType nodeType, Node lnode, Node mnode, Node rnode) : base(nodeType) {
			_lnode = lnode;
			_mnode = mnode;
			_rnode = rnode;
		}

		public Node LNode {
			get { return _lnode;}
		}

		public Node MNode {
			get { return _mnode;}
		}

		public Node RNode {
			get { return _rnode;}
		}
	}

	internal class MultiNode : Node
	{
		protected int _totalNodes;
		protected Node[] _nodes;

		/// <summary>
		/// nodes must not be null; its length is captured once and the array reference itself is
		/// kept.
		/// </summary>
		protected MultiNode(NodeType nodeType, Node[] nodes) : base(nodeType) {
			_totalNodes = nodes.Length;
			_nodes = nodes;
		}

		public int TotalNodes {
			get { return _totalNodes;}
		}

		public Node this[int index] {
			get { return _nodes[index];}
		}
	}

	internal class FunctionNode : MultiNode
	{
		public FunctionNode(string functionName, Node[] argNodes) : 
			base(NodeType.FunctionType, argNodes) {
			_functionName = functionName;
		}

		public string FunctionName {
			get { return _functionName;}
		}

		public int TotalArguments {
			get { return TotalNodes;}
		}

		protected string _functionName;
	}

	internal class NotNode : UnaryNode
	{
		public NotNode(Node node) : base(NodeType.NotType, node) { }
	}

	internal class IsNullNode : UnaryNode
	{
		public IsNullNode(Node node) : base(NodeType.IsNullType, node) { }
	}

	internal class NegateNode : UnaryNode
	{
		public NegateNode(Node node) : base(NodeType.NegateType, node) { }
	}

	internal class BracketedNode : UnaryNode
	{
		public BracketedNode(Node node) : base(NodeType.BracketedType, node) { }
	}

	internal class AndOrNode : BinaryNode
	{
		/// <summary>
		/// The flag picks the tag: true makes an OR node, false an AND node.
		/// </summary>
		public AndOrNode(Node lnode, Node rnode, bool _or) : base(_or ? NodeType.OrType : NodeType.AndType, lnode, rnode) { }
	}

	internal class CastNode : BinaryNode
	{
		public CastNode(Node lnode, Node rnode) : base(NodeType.CastType, lnode, rnode) { }
	}

	internal class LikeNode : TrinaryNode
	{
		/// <summary>
		/// The pattern is stored as MNode and the escape node as RNode.
		/// </summary>
		public LikeNode(Node node, Node pattern, Node escape) : base(NodeType.LikeType, node, pattern, escape) { }
	}

	internal class ListNode : BinaryNode
	{
		/// <summary>
		/// The head becomes LNode and the rest of the list RNode, which is null at the end of the
		/// chain.
		/// </summary>
		public ListNode(Node head, Node list) : base(NodeType.ListType, head, list) { }
	}

	internal class InNode : BinaryNode
	{
		/// <summary>
		/// The right side is always a ListNode holding the values inside the parentheses.
		/// </summary>
		public InNode(Node lnode, ListNode rnode) : base(NodeType.InType, lnode, rnode) { }
	}

	internal class BetweenNode : TrinaryNode
	{
		public BetweenNode(Node lnode, Node mnode, Node rnode) : base(NodeType.BetweenType, lnode, mnode, rnode) { }
	}

	internal class CompareNode : BinaryNode
	{
		/// <summary>
		/// The three flags combine into one operator, e.g. gt and eq together mean &gt;=.
		/// </summary>
		public CompareNode(Node lnode, Node rnode, bool gt, bool eq, bool lt) : base(NodeType.ComparisonType, lnode, rnode) {
			_gt = gt;
			_eq = eq;
			_lt = lt;
		}

		public bool IsGT {
			get { return _gt;}
		}

		public bool IsEQ {
			get { return _eq;}
		}

		public bool IsLT {
			get { return _lt;}
		}

		protected bool _gt;
		protected bool _eq;
		protected bool _lt;
	}

	internal class ArithNode : BinaryNode
	{
		public ArithNode(Node lnode, Node rnode, ArithOpType op) : base(NodeType.ArithType, lnode, rnode) {
			_op = op;
		}

		public ArithOpType Operator {
			get { return _op;}
		}

		protected ArithOpType _op;
	}

	internal class IdentifierNode : Node
	{
		public IdentifierNode(string value) : base(NodeType.IdentifierType) {
			_value = value;
			// Defaults to AnyIdentifier when no kind is given.
			_kind = IdentifierKind.AnyIdentifier;
		}

		public IdentifierNode(string value, IdentifierKind kind) : base(NodeType.IdentifierType) {
			_value = value;
			_kind = kind;
		}

		/// <summary>
		/// Returns the name lowercased on every read, so code comparing identifier names must
		/// compare against lowercase text.
		/// </summary>
		public string Value {
			get { return _value.ToLower();}
		}
		public IdentifierKind Kind {
			get { return _kind;}
		}

		protected string _value;
		protected IdentifierKind _kind;
	}

	internal class DatePartNode : Node
	{
		public DatePartNode(string value) : base(NodeType.DatePartType) {
			_value = value;
		}

		public string Value {
			get { return _value.ToLower();}
		}

		protected string _value;
	}

	internal class LiteralNode : Node
	{
		/// <summary>
		/// value is the literal's source text; the unparsers write TRUE and FALSE kinds from the
		/// kind alone.
		/// </summary>
		public LiteralNode(LiteralKind kind, string value) : base(NodeType.LiteralType) {
			_kind = kind;
			_value = value;
		}

		public string Value {
			get { return _value;}
		}
		public LiteralKind Kind {
			get { return _kind;}
		}

		protected LiteralKind _kind;
		protected string _value;
	}

	internal class RefNode : BinaryNode
	{
		/// <summary>
		/// The right part is always an IdentifierNode, which the unparsers cast without checking.
		/// </summary>
		public RefNode(Node lnode, IdentifierNode rnode) : base(NodeType.RefType, lnode, rnode) { }
	}
}
