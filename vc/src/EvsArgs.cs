/*
 * Builds a newline-separated argument list: each non-empty entry, or name=value pair, is appended
 * after a '\n' separator, and ToString returns the joined text.
 */
using System.Text;

using static System.GC;
using static System.String;

internal class EvsArgs
{
  private StringBuilder m_sb;

  public EvsArgs()
  {
    m_sb = new StringBuilder();
  }

  public EvsArgs Add(string name, string value)
  {
    EvsArgs retVal = Add(name + "=" + value);
    KeepAlive(this);
    return retVal;
  }

  public EvsArgs Add(string arg)
  {
    // Null or empty entries are skipped, so no blank lines appear.
    if(IsNullOrEmpty(arg))
    {
      KeepAlive(this);
      return this;
    }

    if(m_sb.Length > 0)
    {
      m_sb.Append('\n');
    }

    m_sb.Append(arg);

    KeepAlive(this);
    
    return this;
  }

  public override string ToString()
  {
    string retVal = m_sb.ToString();
    KeepAlive(this);
    return retVal;
  }
}
