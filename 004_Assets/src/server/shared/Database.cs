/*
 * Attributes that map a class to a named table, with an optional schema, and a field or property
 * to a named column. The column attribute also carries auto-increment, primary-key and unique
 * flags.
 */
using System;
namespace Database
{
  [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
  public class ColumnAttribute : Attribute
  {
    /// <summary>
    /// Both flags are set to false explicitly. Unique keeps its default of false.
    /// </summary>
    public ColumnAttribute(string name)
    {
      Name = name;

      AutoIncrement = false;
      PrimaryKey = false;
    }

    public bool AutoIncrement { get; set; }
    public bool PrimaryKey { get; set; }
    public bool Unique { get; set; }
    public string Name { get; set; }
  }

  [AttributeUsage(AttributeTargets.Class)]
  public class TableAttribute : Attribute
  {
    public TableAttribute(string name)
    {
      Name = name;
    }

    public string Schema { get; set; }
    public string Name { get; set; }
  }
}
