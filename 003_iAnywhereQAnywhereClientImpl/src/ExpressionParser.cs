using System;
using System.Text;

namespace iAnywhere.QAnywhere.ClientImpl
{
  /// <summary>
  /// Parser for conditions and subscription names.
  /// </summary>
  /// <remarks>
  /// Grammar, lowest precedence to highest precedence
  ///
  ///   start ::= expr end
  ///   end ::= EOF
  ///
  ///
  ///   expr ::= NOT boolExpr
  ///          | boolExpr [ AND | OR ] expr
  ///          | boolExpr
  ///
  ///   boolExpr
  ///        ::= arithExpr op
  ///          | arithExpr
  ///
  ///   op ::= '=' arithExpr | '<' arithExpr | '<=' arithExpr |
  ///          '>' arithExpr | '>=' arithExpr | '<>' arithExpr |
  ///          [ NOT ] IN '(' strList ')' |
  ///          [ NOT ] BETWEEN arithExpr AND arithExpr |
  ///          [ NOT ] LIKE string |
  ///          IS [ NOT ] NULL
  ///
  ///
  ///   arithExpr
  ///        ::= arithExpr1 '+' arithExpr
  ///          | arithExpr1 '-' arithExpr
  ///          | arithExpr1
  ///
  ///   arithExpr1
  ///        ::= arithExpr2 '*' arithExpr1
  ///          | arithExpr2 '/' arithExpr1
  ///          | arithExpr2
  ///
  ///   arithExpr2
  ///        ::= '+' arithElement
  ///          | '-' arithElement
  ///          | arithElement
  ///
  ///   arithElement
  ///        ::= DATEADD '(' dateArg ',' expr ',' expr ')'
  ///          | DATEDIFF '(' dateArg ','  expr ',' expr ')'
  ///          | DATEPART '(' dateArg ',' expr ')'
  ///          | DATETIME '(' expr ')'
  ///          | SUBSTRING '(' expr ',' expr ',' expr ')'
  ///          | LENGTH '('  expr ')'
  ///          | CAST '(' expr AS datatypename ')'
  ///          | id [ '.' id ]*
  ///          | string
  ///          | integer
  ///          | float
  ///          | boolean literal
  ///          | '(' expr ')'
  /// </remarks>
  internal class ExpressionParser
  {
    private Token _next;
    private ExpressionScanner _scanner;

    public ExpressionParser() : base()
    {
      _next = null;
      _scanner = new ExpressionScanner();
    }

    /// <summary>
    /// Verifies the given String starts one of the expected dateparts.
    /// </summary>
    /// <param name="datePart">the datepart to be verified.</param>
    /// <returns>
    /// true if the datePart String matches one of the expected values.
    /// </returns>
    public static bool VerifyDatePart(String datePart)
    {
      datePart = datePart.ToLower();
      return ("year".Equals(datePart) ||
             "quarter".Equals(datePart) ||
             "month".Equals(datePart) ||
             "week".Equals(datePart) ||
             "day".Equals(datePart) ||
             "hour".Equals(datePart) ||
             "minute".Equals(datePart) ||
             "second".Equals(datePart) ||
             "millisecond".Equals(datePart));
    }

    /**
     * Parse one expression. Attach appriopriate nodes that will implement
     * the given boolean or arithmetic expression.
     *
     * @param str textual form of expression
     * @return the main syntax node of the tree representing the given expression
     * @exception ParserException thrown on syntax errors or not implemented elements
     */
    public Node Parse(String str)
    {
      _scanner.SetInput(str);
      Token token = PeekToken();
      if (token.Id == TokenTypeEnum.EOI)
      {
        _scanner.SetInput("1=1");
        _next = null;
      }
      Node node = ParseExpr();
      if (node == null)
      {
        return null;
      }
      token = NextToken();
      if (token.Id != TokenTypeEnum.EOI)
      {
        SyntaxError(token);
        return null;
      }
      return node;
    }

    /**
     * Unlimited lookahead is currently limited to one one token. In the
     * grammar there is no more than one no terminal in a row.
     * All terminals and nonterminals may appear in other positions.
     *
     * @return token which was the result of peeking into the token stream
     */
    private Token PeekToken()
    {
      if (_next == null)
      {
        _next = _scanner.NextToken();
      }
      return (_next);
    }

    /**
     * get next token
     *
     * @return next token
     */
    private Token NextToken()
    {
      if (_next == null)
      {
        return (_scanner.NextToken());
      }
      else
      {
        Token tmp = _next;
        _next = null;
        return (tmp);
      }
    }

    /**
     * Validates the next token and gets The next tokenId. The logic in this
     * class has this property of all LL(k) parsers that context conditions are
     * already validated by the lookahead of 1. Therefore we only expect tokens
     * that could possibly be expected and this validation is full. Only if all
     * expected tokenIds are put in a alternativ the match would fail.
     *
     * @param tokenId expected token
     * @return true if the match was successfull
     * @exception ParserException thrown on syntax error or not implemented elements.
     */
    private bool MatchToken(TokenTypeEnum tokenId)
    {
      Token tmp = NextToken();
      if (tmp.Id != tokenId)
      {
        SyntaxError(tmp);
        return false;
      }
      return true;
    }

    /**
     * Grammar rule for expr.
     *
     * @return sub tree representing expr nonterminal, otherwise null
     * @exception ParserException thrown on syntax error or not implemented elements.
     */
    private Node ParseExpr()
    {
      Node node;
      TokenTypeEnum negopcode;

      Token token = PeekToken();
      if (token.Id == TokenTypeEnum.NOT)
      {
        NextToken();
        node = ParseBoolExpr();
        if (node == null)
        {
          return null;
        }
        return new NotNode(node);
      }
      node = ParseBoolExpr();
      if (node == null)
      {
        return null;
      }

      token = PeekToken();
      if (token.Id == TokenTypeEnum.AND || token.Id == TokenTypeEnum.OR)
      {
        // now we expect an and/or node
        negopcode = token.Id;
        NextToken();
        Node node1 = ParseExpr();
        if (node1 == null)
        {
          return null;
        }
        node = new AndOrNode(node, node1, negopcode == TokenTypeEnum.OR);
      }
      return node;
    }

    /**
     * Grammar rule for bool expr.
     *
     * @return sub tree representing boolexpr nonterminal, otherwise null
     * @exception ParserException thrown on syntax error or not implemented elements.
     */
    private Node ParseBoolExpr()
    {
      Node left, right, center;
      Node node;
      ListNode outNode;
      Token token;
      bool not;

      // first look for arithmetic expression
      left = ParseArithExpr();
      if (left == null)
      {
        return null;
      }

      token = PeekToken();
      switch (token.Id)
      {
        case TokenTypeEnum.IN_TOKEN:
          NextToken();
          if (!MatchToken(TokenTypeEnum.LBRAC))
          {
            return null;
          }
          outNode = ParseStringList();
          if (outNode == null)
          {
            return null;
          }
          if (!MatchToken(TokenTypeEnum.RBRAC))
          {
            return null;
          }
          node = new InNode(left, outNode);
          break;

        case TokenTypeEnum.NOT:
          NextToken();
          token = NextToken();
          // only one of the following branches is taken, depending on
          // the token that follows NOT
          if (token.Id == TokenTypeEnum.LIKE)
          {
            left = ParsePatternExpr(left);
            node = new NotNode(left);
          }
          else if (token.Id == TokenTypeEnum.IN_TOKEN)
          {
            if (!MatchToken(TokenTypeEnum.LBRAC))
            {
              return null;
            }
            outNode = ParseStringList();
            if (outNode == null)
            {
              return null;
            }
            if (!MatchToken(TokenTypeEnum.RBRAC))
            {
              return null;
            }
            left = new InNode(left, outNode);
            node = new NotNode(left);
          }
          else if (token.Id == TokenTypeEnum.BETWEEN)
          {
            right = ParseArithExpr();
            if (right == null)
            {
              return null;
            }
            if (!MatchToken(TokenTypeEnum.AND))
            {
              return null;
            }
            center = ParseArithExpr();
            if (center == null)
            {
              return null;
            }
            left = new BetweenNode(left, right, center);
            node = new NotNode(left);
          }
          else
          {
            SyntaxError(token);
            return null;
          }
          break;

        case TokenTypeEnum.IS:
          NextToken();
          not = false;
          token = NextToken();
          if (token.Id == TokenTypeEnum.NOT)
          {
            token = NextToken();
            not = true;
          }

          if (token.Id != TokenTypeEnum.NUL)
          {
            SyntaxError(token);
            return null;
          }
          left = new IsNullNode(left);
          if (not)
          {
            left = new NotNode(left);
          }
          node = left;
          break;

        case TokenTypeEnum.LIKE:
          NextToken();
          node = ParsePatternExpr(left);
          break;

        case TokenTypeEnum.GT:
        case TokenTypeEnum.GE:
        case TokenTypeEnum.LT:
        case TokenTypeEnum.LE:
          token = NextToken();
          right = ParseArithExpr();
          if (right == null)
          {
            return null;
          }
          left = new CompareNode(left, right,
          // neg, equal, lt
            token.Id == TokenTypeEnum.GT || token.Id == TokenTypeEnum.GE,
            token.Id == TokenTypeEnum.GE || token.Id == TokenTypeEnum.LE,
            token.Id == TokenTypeEnum.LT || token.Id == TokenTypeEnum.LE);
          node = left;
          break;

        case TokenTypeEnum.EQ:
        case TokenTypeEnum.NE:
          token = NextToken();
          right = ParseArithExpr();
          if (right == null)
          {
            return null;
          }
          left = new CompareNode(left, right,
          // neg, equal, lt
             token.Id == TokenTypeEnum.NE,
             token.Id == TokenTypeEnum.EQ,
             token.Id == TokenTypeEnum.NE);
          node = left;
          break;

        case TokenTypeEnum.BETWEEN:
          NextToken();
          right = ParseArithExpr();
          if (right == null)
          {
            return null;
          }
          if (!MatchToken(TokenTypeEnum.AND))
          {
            return null;
          }
          center = ParseArithExpr();
          if (center == null)
          {
            return null;
          }
          node = new BetweenNode(left, right, center);
          break;
        default:
          node = left;
          break;
      }
      return node;
    }

    /**
     * Grammar rule for pattern expr.
     *
     * @param arg textual form
     * @return subtree representing pattern expr nonterminal, otherwise null
     * @exception ParserException thrown on syntax error or not implemented elements.
     */
    private Node ParsePatternExpr(Node arg)
    {
      Token tmp;
      Node node;

      tmp = NextToken();
      if (tmp.Id != TokenTypeEnum.STR)
      {
        SyntaxError(tmp);
        return null;
      }
      Token tmp2 = PeekToken();
      if (tmp2.Id == TokenTypeEnum.ESCAPE)
      {
        SyntaxError(tmp);
        return null;
      }
      node = new LiteralNode(LiteralKind.StringType, tmp.Value);
      node = new LikeNode(arg, node, null);
      return node;
    }

    /**
     * Grammer rule for string list.
     *
     * @return sub tree representing string list nonterminal, otherwise null
     * @exception ParserException thrown on syntax error or not implemented elements.
     */
    private ListNode ParseStringList()
    {
      Node node, node1;
      Token token;

      node = ParseArithElement();
      if (node == null)
      {
        return null;
      }
      token = PeekToken();
      if (token.Id == TokenTypeEnum.COMMA)
      {
        NextToken();
        node1 = ParseStringList();
        if (node1 == null)
        {
          return null;
        }
        return new ListNode(node, node1);
      }
      else
      {
        return new ListNode(node, null);
      }
    }

    /**
     * Grammar rule for arith expr.
     *
     * @return sub tree representing arithexpr nonterminal, otherwise null
     * @exception ParserException thrown on syntax error or not implemented elements.
     */
    private Node ParseArithExpr()
    {
      Node tmp = ParseArithExpr1();
      if (tmp == null)
      {
        return null;
      }
      Token token = PeekToken();
      switch (token.Id)
      {
        case TokenTypeEnum.CROSS:
        case TokenTypeEnum.DASH:
          ArithOpType op = (token.Id == TokenTypeEnum.CROSS) ? ArithOpType.PlusType : ArithOpType.MinusType;
          NextToken();
          Node tmp2 = ParseArithExpr();
          if (tmp2 == null)
          {
            return null;
          }
          return new ArithNode(tmp, tmp2, op);
      }
      return tmp;
    }

    /**
 * Grammar rule for arith expr 1.
 *
 * @return sub tree representing arithexpr1 nonterminal, otherwise null
 * @exception ParserException thrown on syntax error or not implemented elements.
 */
    private Node ParseArithExpr1()
    {
      Node tmp = ParseArithExpr2();
      if (tmp == null)
      {
        return null;
      }
      Token tokencb = PeekToken();
      switch (tokencb.Id)
      {
        case TokenTypeEnum.STAR:
        case TokenTypeEnum.SLASH:
          ArithOpType op = (tokencb.Id == TokenTypeEnum.STAR) ? ArithOpType.MultiplyType : ArithOpType.DivideType;
          NextToken();
          Node tmp2 = ParseArithExpr1();
          if (tmp2 == null)
          {
            return null;
          }
          return new ArithNode(tmp, tmp2, op);
      }
      return tmp;
    }

    /**
     * Grammar rule for arith expr 2.
     *
     * @return sub tree representing arithexpr2 nonterminal, otherwise null
     * @exception ParserException thrown on syntax error or not implemented elements.
     */
    private Node ParseArithExpr2()
    {
      Token token;

      token = PeekToken();
      switch (token.Id)
      {
        case TokenTypeEnum.CROSS:
          NextToken();
          return ParseArithElement();
        case TokenTypeEnum.DASH:
          NextToken();
          Node node = ParseArithElement();
          if (node == null) return null;
          return new NegateNode(node);
        default:
          return ParseArithElement();
      }
    }

    /**
     * Grammar rule for arith expr 3.
     *
     * @return syntax node representing corresponding leaf of the textual form/token
     * @exception ParserException thrown on syntax error or not implemented elements.
     */
    private Node ParseArithElement()
    {
      Node node;
      Node arg1, arg2, arg3;
      Token token;
      Token datepart;
      Node[] args;

      token = NextToken();
      switch (token.Id)
      {
        case TokenTypeEnum.LBRAC:
          node = ParseExpr();
          if (node == null)
          {
            return null;
          }
          if (!MatchToken(TokenTypeEnum.RBRAC))
          {
            return null;
          }
          node = new BracketedNode(node);
          return node;

        case TokenTypeEnum.CAST:
          if (!MatchToken(TokenTypeEnum.LBRAC))
          {
            return null;
          }
          node = ParseExpr();
          if (node == null)
          {
            return null;
          }
          if (!MatchToken(TokenTypeEnum.AS))
          {
            return null;
          }
          token = NextToken();
          if (token.Id != TokenTypeEnum.ID)
          {
            SyntaxError(token);
            return null;
          }

          Node type = new LiteralNode(LiteralKind.TypeType, token.Value);
          if (!MatchToken(TokenTypeEnum.RBRAC))
          {
            return null;
          }
          return new CastNode(node, type);

        case TokenTypeEnum.DATEADD:
          if (!MatchToken(TokenTypeEnum.LBRAC))
          {
            return null;
          }
          datepart = NextToken();
          if (datepart.Id != TokenTypeEnum.ID)
          {
            SyntaxError(datepart);
            return null;
          }
          if (!VerifyDatePart(datepart.Value))
          {
            SyntaxError(datepart.Value);
            return null;
          }
          if (!MatchToken(TokenTypeEnum.COMMA))
          {
            return null;
          }
          arg1 = ParseExpr();
          if (arg1 == null)
          {
            return null;
          }
          if (!MatchToken(TokenTypeEnum.COMMA))
          {
            return null;
          }
          arg2 = ParseExpr();
          if (arg2 == null)
          {
            return null;
          }
          if (!MatchToken(TokenTypeEnum.RBRAC))
          {
            return null;
          }
          arg3 = new DatePartNode(datepart.Value);
          args = new Node[3];
          args[0] = arg3;
          args[1] = arg1;
          args[2] = arg2;
          return new FunctionNode("dateadd", args);

        case TokenTypeEnum.DATEDIFF:
          if (!MatchToken(TokenTypeEnum.LBRAC))
          {
            return null;
          }
          datepart = NextToken();
          if (datepart.Id != TokenTypeEnum.ID)
          {
            SyntaxError(datepart);
            return null;
          }
          if (!VerifyDatePart(datepart.Value))
          {
            SyntaxError(datepart.Value);
            return null;
          }
          if (!MatchToken(TokenTypeEnum.COMMA))
          {
            return null;
          }
          arg1 = ParseExpr();
          if (arg1 == null)
          {
            return null;
          }
          if (!MatchToken(TokenTypeEnum.COMMA))
          {
            return null;
          }
          arg2 = ParseExpr();
          if (arg2 == null)
          {
            return null;
          }
          if (!MatchToken(TokenTypeEnum.RBRAC))
          {
            return null;
          }
          arg3 = new DatePartNode(datepart.Value);
          args = new Node[3];
          args[0] = arg3;
          args[1] = arg1;
          args[2] = arg2;
          return new FunctionNode("datediff", args);

        case TokenTypeEnum.DATEPART:
          if (!MatchToken(TokenTypeEnum.LBRAC))
          {
            return null;
          }
          datepart = NextToken();
          if (datepart.Id != TokenTypeEnum.ID)
          {
            SyntaxError(datepart);
            return null;
          }
          if (!(VerifyDatePart(datepart.Value) || "weekday".Equals(datepart.Value.ToLower()) || "dayofyear".Equals(datepart.Value.ToLower())))
          {
            SyntaxError(datepart.Value);
            return null;
          }
          if (!MatchToken(TokenTypeEnum.COMMA))
          {
            return null;
          }
          arg2 = ParseExpr();
          if (arg2 == null)
          {
            return null;
          }
          if (!MatchToken(TokenTypeEnum.RBRAC))
          {
            return null;
          }
          arg3 = new DatePartNode(datepart.Value);
          args = new Node[2];
          args[0] = arg3;
          args[1] = arg2;
          return new FunctionNode("datepart", args);

        case TokenTypeEnum.DATETIME_FUNCTION:
          if (!MatchToken(TokenTypeEnum.LBRAC))
          {
            return null;
          }
          arg2 = ParseExpr();
          if (arg2 == null)
          {
            return null;
          }
          if (!MatchToken(TokenTypeEnum.RBRAC))
          {
            return null;
          }
          args = new Node[1];
          args[0] = arg2;
          return new FunctionNode("datetime", args);

        case TokenTypeEnum.SUBSTRING:
          if (!MatchToken(TokenTypeEnum.LBRAC))
          {
            return null;
          }
          arg1 = ParseExpr();
          if (arg1 == null)
          {
            return null;
          }
          if (!MatchToken(TokenTypeEnum.COMMA))
          {
            return null;
          }
          arg2 = ParseExpr();
          if (arg2 == null)
          {
            return null;
          }
          if (!MatchToken(TokenTypeEnum.COMMA))
          {
            return null;
          }
          arg3 = ParseExpr();
          if (arg3 == null)
          {
            return null;
          }
          if (!MatchToken(TokenTypeEnum.RBRAC))
          {
            return null;
          }
          args = new Node[3];
          args[0] = arg1;
          args[1] = arg2;
          args[2] = arg3;
          return new FunctionNode("substring", args);

        case TokenTypeEnum.LENGTH:
          if (!MatchToken(TokenTypeEnum.LBRAC))
          {
            return null;
          }
          arg1 = ParseExpr();
          if (arg1 == null)
          {
            return null;
          }
          if (!MatchToken(TokenTypeEnum.RBRAC))
          {
            return null;
          }
          args = new Node[1];
          args[0] = arg1;
          return new FunctionNode("length", args);

        case TokenTypeEnum.ID:
          // Determine if we have a normal identifier or a column reference.
          IdentifierNode head = new IdentifierNode(token.Value);
          node = head;
          Token tmpch = PeekToken();
          if (tmpch.Id == TokenTypeEnum.DOT)
          {
            // Handle special identifier for message and store column references.
            if ("ias_store".Equals(head.Value.ToLower()))
            {
              NextToken();
              token = NextToken();
              if (token.Id == TokenTypeEnum.ID)
              {
                node = new IdentifierNode(token.Value, IdentifierKind.StoreIdentifier);
              }
              else
              {
                SyntaxError(token);
                return null;
              }
            }
            else if ("ias_message".Equals(head.Value.ToLower()))
            {
              NextToken();
              token = NextToken();
              if (token.Id == TokenTypeEnum.ID)
              {
                node = new IdentifierNode(token.Value, IdentifierKind.MessageIdentifier);
              }
              else
              {
                SyntaxError(token);
                return null;
              }
            }

            tmpch = PeekToken();
            while (tmpch.Id == TokenTypeEnum.DOT)
            {
              NextToken();
              token = NextToken();
              if (token.Id == TokenTypeEnum.ID)
              {
                node = new RefNode(node, new IdentifierNode(token.Value));
              }
              else
              {
                SyntaxError(token);
                return null;
              }
              tmpch = PeekToken();
            }
          }
          return node;

        case TokenTypeEnum.STR:
          node = new LiteralNode(LiteralKind.StringType, token.Value);
          return node;

        case TokenTypeEnum.INTEGER:
          node = new LiteralNode(LiteralKind.LongType, token.Value);
          return node;

        case TokenTypeEnum.NUMERIC:
          node = new LiteralNode(LiteralKind.DoubleType, token.Value);
          return node;

        case TokenTypeEnum.FLT:
          node = new LiteralNode(LiteralKind.DoubleType, token.Value);
          return node;

        case TokenTypeEnum.TRUE_LITERAL:
        case TokenTypeEnum.YES_LITERAL:
        case TokenTypeEnum.Y_LITERAL:
        case TokenTypeEnum.T_LITERAL:
        case TokenTypeEnum.ON_LITERAL:
          node = new LiteralNode(LiteralKind.TrueType, null);
          return node;

        case TokenTypeEnum.FALSE_LITERAL:
        case TokenTypeEnum.NO_LITERAL:
        case TokenTypeEnum.N_LITERAL:
        case TokenTypeEnum.F_LITERAL:
        case TokenTypeEnum.OFF_LITERAL:
          node = new LiteralNode(LiteralKind.FalseType, null);
          return node;

        case TokenTypeEnum.UNTERMINATED_STR:
          SyntaxError(token);
          return null;
        default:
          SyntaxError(token);
          return null;
      }
    }

    /**
     * Raise appropriate ParserException.
     *
     * @param token the token which resulted in a syntax error
     * @exception ParserException thrown on syntax error or not implemented elements.
     */
    private void SyntaxError(Token token)
    {
      if (token.Id == TokenTypeEnum.EOI)
      {
        throw new ParserException(ResMan.GetString(ResID.PAR1));
      }
      if (token.Id == TokenTypeEnum.UNTERMINATED_STR)
      {
        throw new ParserException(ResMan.GetString(ResID.PAR3, token.Value));
      }
      SyntaxError(token.Value);
    }

    /**
     * Raise appropriate ParserException.
     *
     * @param token the token which resulted in a syntax error
     * @exception ParserException thrown on syntax error or not implemented elements.
     */
    private void SyntaxError(String token)
    {
      throw new ParserException(ResMan.GetString(ResID.PAR2, token));
    }
  }
}
