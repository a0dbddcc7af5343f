/*
 * Turns a selection rule string into SQL text. RuleToSql parses the rule into a Node tree with
 * ExpressionParser, then walks the tree depth-first, appending each node's SQL form to a shared
 * StringBuilder. The Unparseb(Node) dispatcher switches on the node's type tag and casts to the
 * concrete class, so the overload for that class runs. Every overload is virtual, letting a
 * store-specific subclass replace how identifiers, literals or references are written, and
 * GetUnparser picks that subclass from the store type. The buffer and the property-reference list
 * are instance state reset per call, so one instance must not convert two rules at once.
 */
using System.Collections;
using System.Text;

namespace iAnywhere.QAnywhere.ClientImpl
{
	internal class ExpressionUnparser
	{
		/// <summary>
		/// UltraLite stores get ULExpressionUnparser; every other StoreTypes value falls through to
		/// SAExpressionUnparser.
		/// </summary>
		public static ExpressionUnparser GetUnparser(StoreTypes storeType)
		{
				switch(storeType) {
			case StoreTypes.ULTRALITE:
				return new ULExpressionUnparser();
			default:
				return new SAExpressionUnparser();
			}
		}

		protected ExpressionUnparser()
		{
			_buf = new StringBuilder();
		}

		/// <summary>
		/// Resets propRefs first, so GetPropRefs afterwards reports only the properties named by
		/// this rule. Throws ParserException carrying the rule text when the parser returns no
		/// tree.
		/// </summary>
		public string RuleToSql(string rule)
		{
			propRefs = new ArrayList();
			parser = new ExpressionParser();
			Node node = parser.Parse(rule);
			if(node == null) {
                throw new ParserException(ResMan.GetString(ResID.STR_ExpressionUnparser_ParseFailed_with_token_, rule));
			}
			return Unparse(node);
		}

		/// <summary>
		/// Returns null until RuleToSql has run once on this instance.
		/// </summary>
		public ArrayList GetPropRefs()
		{
			return propRefs;
		}

		/// <summary>
		/// Starts a fresh buffer, so text from an earlier conversion never leaks into this result.
		/// </summary>
		protected string Unparse(Node node)
		{
			_buf = new StringBuilder();
			Unparseb(node);
			return _buf.ToString();
		}

		/// <summary>
		/// A node whose type has no case here appends nothing to the output.
		/// </summary>
		protected virtual void Unparseb(Node node)
		{
			switch(node.Type) {
			case NodeType.AndType:
				Unparseb((AndOrNode)node);
				break;
			case NodeType.ArithType:
				Unparseb((ArithNode)node);
				break;
			case NodeType.BetweenType:
				Unparseb((BetweenNode)node);
				break;
			case NodeType.BracketedType:
				Unparseb((BracketedNode)node);
				break;
			case NodeType.ComparisonType:
				Unparseb((CompareNode)node);
				break;
			case NodeType.IdentifierType:
				Unparseb((IdentifierNode)node);
				break;
			case NodeType.InType:
				Unparseb((InNode)node);
				break;
			case NodeType.IsNullType:
				Unparseb((IsNullNode)node);
				break;
			case NodeType.LikeType:
				Unparseb((LikeNode)node);
				break;
			case NodeType.ListType:
				Unparseb((ListNode)node);
				break;
			case NodeType.LiteralType:
				Unparseb((LiteralNode)node);
				break;
			case NodeType.NegateType:
				Unparseb((NegateNode)node);
				break;
			case NodeType.NotType:
				Unparseb((NotNode)node);
				break;
			case NodeType.OrType:
				Unparseb((AndOrNode)node);
				break;
			case NodeType.CastType:
				Unparseb((CastNode)node);
				break;
			case NodeType.RefType:
				Unparseb((RefNode)node);
				break;
			case NodeType.FunctionType:
				Unparseb((FunctionNode)node);
				break;
			case NodeType.DatePartType:
				Unparseb((DatePartNode)node);
				break;
			}
		}

		protected virtual void Unparseb(NotNode node)
		{
			_buf.Append("NOT ");
			Unparseb(node.NodeObj);
		}

		protected virtual void Unparseb(IsNullNode node)
		{
			Unparseb(node.NodeObj);
			_buf.Append(" IS NULL ");
		}

		protected virtual void Unparseb(NegateNode node)
		{
			_buf.Append('-');
			Unparseb(node.NodeObj);
		}

		protected virtual void Unparseb(BracketedNode node)
		{
			_buf.Append('(');
			Unparseb(node.NodeObj);
			_buf.Append(')');
		}

		protected virtual void Unparseb(AndOrNode node)
		{
			Unparseb(node.LNode);
			_buf.Append((node.Type == NodeType.AndType) ? " AND " : " OR ");
			Unparseb(node.RNode);
		}

		protected virtual void Unparseb(CastNode node)
		{
			_buf.Append("CAST (");
			Unparseb(node.LNode);
			_buf.Append(" AS ");
			Unparseb(node.RNode);
			_buf.Append(')');
		}

		protected virtual void Unparseb(LikeNode node)
		{
			Unparseb(node.LNode);
			_buf.Append(" LIKE ");
			Unparseb(node.MNode);
		}

		/// <summary>
		/// Lists are right-nested: a,b,c arrives as ListNode(a, ListNode(b, ListNode(c, null))),
		/// and the comma chain stops where RNode is null.
		/// </summary>
		protected virtual void Unparseb(ListNode node)
		{
			Unparseb(node.LNode);
			if(node.RNode != null) {
				_buf.Append(',');
				Unparseb(node.RNode);
			}
		}

		protected virtual void Unparseb(InNode node)
		{
			Unparseb(node.LNode);
			_buf.Append(" IN (");
			Unparseb(node.RNode);
			_buf.Append(')');
		}

		protected virtual void Unparseb(BetweenNode node)
		{
			Unparseb(node.LNode);
			_buf.Append(" BETWEEN ");
			Unparseb(node.MNode);
			_buf.Append(" AND ");
			Unparseb(node.RNode);
		}

		/// <summary>
		/// Flags are written in the order &lt;, &gt;, =, so lt with eq yields "&lt;=", gt with eq
		/// yields "&gt;=", lt with gt yields "&lt;&gt;", and eq alone yields "=".
		/// </summary>
		protected virtual void Unparseb(CompareNode node)
		{
			Unparseb(node.LNode);
			_buf.Append(' ');
			if(node.IsLT) {
				_buf.Append('<');
			}
			if(node.IsGT) {
				_buf.Append('>');
			}
			if(node.IsEQ) {
				_buf.Append('=');
			}
			_buf.Append(' ');
			Unparseb(node.RNode);
		}

		protected virtual void Unparseb(ArithNode node)
		{
			Unparseb(node.LNode);
			_buf.Append(' ');
			switch(node.Operator) {
			case ArithOpType.DivideType:
				_buf.Append('/');
				break;
			case ArithOpType.MinusType:
				_buf.Append('-');
				break;
			case ArithOpType.MultiplyType:
				_buf.Append('*');
				break;
			case ArithOpType.PlusType:
				_buf.Append('+');
				break;
			}
			_buf.Append(' ');
			Unparseb(node.RNode);
		}

		protected virtual void Unparseb(IdentifierNode node)
		{
			_buf.Append(node.Value);
		}

		protected virtual void Unparseb(DatePartNode node)
		{
			_buf.Append(node.Value);
		}

		/// <summary>
		/// Writes only the right-hand identifier; this base form does not emit the left part of the
		/// reference.
		/// </summary>
		protected virtual void Unparseb(RefNode node)
		{
			Unparseb((IdentifierNode)node.RNode);
		}

		/// <summary>
		/// Numeric, string and type literals are copied verbatim from their source text; no quoting
		/// or escaping is added here.
		/// </summary>
		protected virtual void Unparseb(LiteralNode node)
		{
			switch(node.Kind) {
			case LiteralKind.DoubleType:
			case LiteralKind.LongType:
			case LiteralKind.NumericType:
			case LiteralKind.StringType:
				_buf.Append(node.Value);
				break;
			case LiteralKind.TypeType:
				_buf.Append(node.Value);
				break;
			case LiteralKind.FalseType:
				_buf.Append("FALSE");
				break;
			case LiteralKind.TrueType:
				_buf.Append("TRUE");
				break;
			}
		}

		/// <summary>
		/// Arguments are joined by commas with no spaces, e.g. a call with arguments a and b
		/// becomes f(a,b).
		/// </summary>
		protected virtual void Unparseb(FunctionNode node)
		{
			_buf.Append(node.FunctionName);
			_buf.Append('(');
			for(int i = 0;i < node.TotalArguments;++i) {
				if(i > 0) {
					_buf.Append(',');
				}
				Unparseb(node[i]);
			}
			_buf.Append(')');
		}

		protected ArrayList propRefs;
		protected ExpressionParser parser;
		protected StringBuilder _buf;
	}
}
