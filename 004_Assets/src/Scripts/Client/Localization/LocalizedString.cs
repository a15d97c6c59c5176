/*
 * Wraps a text id with optional named parameters and positional format arguments, and turns them
 * into display text when converted to string. Resolution runs in a fixed order: the id, then its
 * localized value if one exists, then {name} substitution from AddParam, then string.Format with
 * the constructor arguments. The implicit conversions let fields be assigned from, and read as,
 * plain strings.
 */
namespace DalleNia
{
  using Localization;
  using System.Collections.Generic;

  /// <summary>Wrapper around a localized string and provides implicit conversion to/from a string to provide inspector usability.</summary>
  public class LocalizedString
  {
    /// <summary>
    /// Shared static instance, so calling AddParam on it changes the parameters seen by every user
    /// of LEVEL_START.
    /// </summary>
    public static readonly LocalizedString LEVEL_START = new LocalizedString("LEVEL_START");

    private readonly string __textid;
    private Dictionary<string, object> __params;
    private object[] __args;

    public LocalizedString(string id)
    {
      __textid = id;
    }
    public LocalizedString(string id, params object[] args)
    {
      __textid = id;
      this.__args = args;
    }

    public string TextId
    {
      get { return __textid; }
    }
    public Dictionary<string, object> Params
    {
      get { return __params; }
    }
    public object[] Args
    {
      get { return this.__args; }
    }

    protected string LocalizedValue
    {
      get
      {
        string returnValue = __textid;
        
        if (returnValue.Localize_Has())
          returnValue = returnValue.Localize_Get();

        if (__params != null)
        {
          foreach (var param in __params)
          {
            // Example: template "Level {n} of {0}", AddParam("n", 3) and args {10} give "Level 3
            // of 10". Named keys are replaced before formatting, and a null parameter value throws
            // here from ToString.
            returnValue = returnValue.Replace(string.Format("{{{0}}}", param.Key), param.Value.ToString());
          }
        }

        if (__args != null)
          return string.Format(returnValue, __args);
        return returnValue;
      }
    }

    /// <summary>
    /// Returns this so calls can be chained; Dictionary.Add throws ArgumentException if the same id
    /// is added twice.
    /// </summary>
    public LocalizedString AddParam(string id, object value)
    {
      if (__params == null)
        __params = new Dictionary<string, object>();
      __params.Add(id, value);
      return this;
    }
    public override bool Equals(object obj)
    {
      if (obj is LocalizedString)
      {
        return
           object.Equals(this.__textid, ((LocalizedString)obj).__textid) &&
           object.Equals(this.__args, ((LocalizedString)obj).__args);
      }
      return false;
    }

    public override int GetHashCode()
    {
      return base.GetHashCode();
    }

    public static implicit operator string(LocalizedString value)
    {
      if (value == null)
        return null;
      return value.LocalizedValue;
    }
    public static implicit operator LocalizedString(string value)
    {
      return new LocalizedString(value);
    }
  }

}
