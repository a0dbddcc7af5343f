using System;

namespace iAnywhere.QAnywhere.ClientImpl
{
  /// <summary>
  /// Partial scanner implementation, independent of tokenization rules.
  /// </summary>
  internal abstract class Scanner
  {
    protected String _in;
    protected int _index;

    public Scanner() : base()
    {
      _in = null;
    }

    /// <summary>
    /// Use this method to emit a sequence of tokens.
    /// </summary>
    internal abstract Token NextToken();

    /// <summary>
    /// Sets the string to be tokenized and restarts at its beginning.
    /// </summary>
    internal virtual void SetInput(String str)
    {
      _in = str;
      _index = 0;
    }

    /// <summary>
    /// Skips white spaces so that the call of nextToken starts looking for a token
    /// right at the begining of one.
    /// </summary>
    protected virtual void SkipWhiteSpace()
    {
      while (_index < _in.Length)
      {
        switch (_in[_index])
        {
          case '\t':
          case '\n':
          case '\f':
          case '\r':
          case ' ':
            _index++;
            continue;
          default:
            return;
        }
      }
    }

    /// <summary>
    /// To be implemented by concrete scanner implementation.
    /// </summary>
    protected abstract Token GetReserved(String str);
  }
}
