/*
 * Turns a condition string into tokens, one per NextToken call, for the expression parser to
 * consume. It reads the input text and cursor inherited from Scanner, so SetInput must be called
 * before the first token is requested. Words and symbols are matched case-insensitively against a
 * reserved table; words not found become ID tokens and unknown symbols become UNK tokens. Strings
 * and numbers are scanned by hand so that quote escaping and decimal or exponent forms decide the
 * token type.
 */
using System;
using System.Collections;
using System.Text;

namespace iAnywhere.QAnywhere.ClientImpl
{
  /// <summary>
  /// This scanner implements the tokenization rules as they are applicable to
  /// condition expressions.
  /// </summary>
  internal class ExpressionScanner : Scanner
  {
    /// <summary>
    /// Maps the upper-case spelling of each keyword, operator and one-character symbol to its token
    /// type; GetReserved is the only reader.
    /// </summary>
    private Hashtable _reserved;

    public ExpressionScanner()
      : base()
    {
      _reserved = new Hashtable();
      _reserved.Add("=", TokenTypeEnum.EQ);
      _reserved.Add("<", TokenTypeEnum.LT);
      _reserved.Add("<=", TokenTypeEnum.LE);
      _reserved.Add(">", TokenTypeEnum.GT);
      _reserved.Add(">=", TokenTypeEnum.GE);
      _reserved.Add("<>", TokenTypeEnum.NE);
      _reserved.Add("(", TokenTypeEnum.LBRAC);
      _reserved.Add(")", TokenTypeEnum.RBRAC);
      _reserved.Add(",", TokenTypeEnum.COMMA);
      _reserved.Add("+", TokenTypeEnum.CROSS);
      _reserved.Add("-", TokenTypeEnum.DASH);
      _reserved.Add("*", TokenTypeEnum.STAR);
      _reserved.Add("/", TokenTypeEnum.SLASH);
      _reserved.Add(".", TokenTypeEnum.DOT);
      _reserved.Add("DATEADD", TokenTypeEnum.DATEADD);
      _reserved.Add("DATEDIFF", TokenTypeEnum.DATEDIFF);
      _reserved.Add("DATEPART", TokenTypeEnum.DATEPART);
      _reserved.Add("DATETIME", TokenTypeEnum.DATETIME_FUNCTION);
      _reserved.Add("SUBSTRING", TokenTypeEnum.SUBSTRING);
      _reserved.Add("LENGTH", TokenTypeEnum.LENGTH);
      _reserved.Add("CAST", TokenTypeEnum.CAST);
      _reserved.Add("AS", TokenTypeEnum.AS);
      _reserved.Add("NOT", TokenTypeEnum.NOT);
      _reserved.Add("OR", TokenTypeEnum.OR);
      _reserved.Add("AND", TokenTypeEnum.AND);
      _reserved.Add("BETWEEN", TokenTypeEnum.BETWEEN);
      _reserved.Add("IN", TokenTypeEnum.IN_TOKEN);
      _reserved.Add("IS", TokenTypeEnum.IS);
      _reserved.Add("NULL", TokenTypeEnum.NUL);
      _reserved.Add("LIKE", TokenTypeEnum.LIKE);
      _reserved.Add("TRUE", TokenTypeEnum.TRUE_LITERAL);
      _reserved.Add("YES", TokenTypeEnum.YES_LITERAL);
      // Single letters such as Y, T, N and F are reserved too, so a bare identifier spelled t or n
      // scans as a boolean literal rather than an ID.
      _reserved.Add("Y", TokenTypeEnum.Y_LITERAL);
      _reserved.Add("T", TokenTypeEnum.T_LITERAL);
      _reserved.Add("ON", TokenTypeEnum.ON_LITERAL);
      _reserved.Add("FALSE", TokenTypeEnum.FALSE_LITERAL);
      _reserved.Add("NO", TokenTypeEnum.NO_LITERAL);
      _reserved.Add("N", TokenTypeEnum.N_LITERAL);
      _reserved.Add("F", TokenTypeEnum.F_LITERAL);
      _reserved.Add("OFF", TokenTypeEnum.OFF_LITERAL);
    }

    /// <summary>
    /// Provides implementation of scanner.
    /// </summary>
    /// <param name="str">string representation of the reserved token</param>
    /// <returns>
    /// Token with both a tokenId and the string representation, or null if
    /// the string is not reserved.
    /// </returns>
    protected override Token GetReserved(String str)
    {
      // Upper-casing makes keyword lookup case-insensitive; the returned token carries the
      // upper-cased text, so "like" yields LIKE with value "LIKE".
      str = str.ToUpper();
      if (_reserved.Contains(str))
      {
        return new Token((TokenTypeEnum)_reserved[str], str);
      }
      return null;
    }

    /// <summary>
    /// Find the value of identifier tokens.
    /// </summary>
    /// <returns>Next token to be found.</returns>
    internal override Token NextToken()
    {
      char ch;
      Token token;
      char sign;

      SkipWhiteSpace();
      if (_index >= _in.Length)
      {
        // After trailing whitespace the scanner returns EOI with an empty value, and keeps doing
        // so on every later call.
        return new Token(TokenTypeEnum.EOI, "");
      }

      int start = _index;
      ch = _in[_index++];
      StringBuilder tmpsb = new StringBuilder();
      if (ch == '\'')
      {
        tmpsb.Append(ch);
        while (true)
        {
          if (_index >= _in.Length)
          {
            // Without a closing quote the token holds all remaining input from the opening quote
            // on, which the parser reports as an unterminated string.
            return new Token(TokenTypeEnum.UNTERMINATED_STR, _in.Substring(start));
          }
          ch = _in[_index++];
          tmpsb.Append(ch);
          if (ch == '\'')
          {
            // A doubled quote is an escaped quote and both characters stay in the value: input
            // 'it''s' gives STR with value 'it''s', surrounding quotes included.
            if (_index >= _in.Length || (_in[_index] != '\''))
            {
              break;
            }
            else
            {
              tmpsb.Append(ch);
              _index++;
            }
          }
        }
        return new Token(TokenTypeEnum.STR, tmpsb.ToString());
      }
      else if (char.IsDigit(ch))
      {
        // Digit runs alternate with at most one '.' and one exponent marker: "42" gives INTEGER,
        // "12.5" NUMERIC and "1.5e-3" FLT with value "1.5E-3".
        tmpsb.Append(ch);

        bool seenDot = false;
        bool seenExp = false;
        while (true)
        {
          while (_index < _in.Length)
          {
            ch = _in[_index];
            if (!char.IsDigit(ch))
            {
              break;
            }
            _index++;
            tmpsb.Append(ch);
          }
          if (_index < _in.Length && !seenDot && _in[_index] == '.')
          {
            tmpsb.Append('.');
            _index++;
            seenDot = true;
          }
          else if (_index < _in.Length && !seenExp && char.ToUpper(_in[_index]) == 'E')
          {
            tmpsb.Append('E');
            _index++;
            seenExp = true;
            // Once an exponent is seen no '.' is accepted, so "1e3.4" yields FLT "1E3" followed by
            // a DOT token.
            seenDot = true; // ensures float parsing
            // Only '-' is taken as an exponent sign; in "1e+3" the '+' is left behind and scans as
            // a separate CROSS token.
            if (_index < _in.Length && (_in[_index] == '-'))
            {
              tmpsb.Append('-');
              _index++;
            }
          }
          else
          {
            break;
          }
        }

        if (seenExp)
        {
          return new Token(TokenTypeEnum.FLT, tmpsb.ToString());
        }
        else if (seenDot)
        {
          return new Token(TokenTypeEnum.NUMERIC, tmpsb.ToString());

        }
        else
        {
          return new Token(TokenTypeEnum.INTEGER, tmpsb.ToString());
        }
      }
      else if (char.IsLetter(ch))
      {
        // Identifiers begin with a letter and may continue with letters, digits, '_' or '$'.
        tmpsb.Append(ch);
        while (_index < _in.Length)
        {
          ch = _in[_index];
          if (char.IsLetterOrDigit(ch) || ch == '_' || ch == '$')
          {
            _index++;
            tmpsb.Append(ch);
          }
          else
          {
            break;
          }
        }
        token = GetReserved(tmpsb.ToString());
        if (token == null)
        {
          // Non-reserved words keep their original case in the ID token, unlike reserved ones.
          token = new Token(TokenTypeEnum.ID, tmpsb.ToString());
        }
        return token;
      }
      else if (ch == '>')
      {
        // One character of lookahead picks between '>' and '>=' without consuming the next
        // character unless it completes the operator.
        if (_index >= _in.Length)
        {
          return GetReserved(">");
        }
        sign = _in[_index];
        if (sign == '=')
        {
          _index++;
          return GetReserved(">=");
        }
        else
        {
          return GetReserved(">");
        }
      }
      else if (ch == '<')
      {
        if (_index >= _in.Length)
        {
          return GetReserved("<");
        }
        sign = _in[_index];
        if (sign == '=')
        {
          _index++;
          return GetReserved("<=");
        }
        else if (sign == '>')
        {
          _index++;
          return GetReserved("<>");
        }
        else
        {
          return GetReserved("<");
        }
      }
      else
      {
        // Every other character, including '=', '(' and '.', is looked up on its own; anything not
        // in the table becomes UNK, which the parser has no rule for.
        tmpsb.Append(ch);
        token = GetReserved(tmpsb.ToString());
        if (token == null)
        {
          return new Token(TokenTypeEnum.UNK, tmpsb.ToString());
        }
        return token;
      }
    }
  }
}
