/*
 * Lazily creates one shared CUserInfo with double-checked locking, and declares a repeatable
 * assembly-level attribute taking a namespace name.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

using static System.GC;

internal class SharedUserInfo
{
  public static CUserInfo Get()
  {
    if (s_info == null)
    {
      Monitor.Enter(s_lock);

      try
      {
        // Rechecked under the lock so two threads that both passed the first test still create
        // only one instance.
        if (s_info == null)
        {
          s_info = new CUserInfo();
        }
      }
      finally
      {
        Monitor.Exit(s_lock);
      }
    }

    return s_info;
  }

  private static CUserInfo s_info;
  private static object s_lock = new object();
}

namespace vc.cppcli.attributes.cz
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal class CppInlineNamespaceAttribute : Attribute
    {
        public CppInlineNamespaceAttribute(string namespaceName)
        {
        }
    }
}
