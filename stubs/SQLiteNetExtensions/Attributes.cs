// Stand-in for SQLiteNetExtensions (not served here): the relationship attributes TraceApp's tables
// carry. Relationship properties derive from sqlite-net's Ignore, so they get no column of their own.
using System;
using SQLite;

namespace SQLiteNetExtensions.Attributes
{
    [Flags]
    public enum CascadeOperation
    {
        None = 0,
        CascadeRead = 1,
        CascadeInsert = 2,
        CascadeDelete = 4,
        All = CascadeRead | CascadeInsert | CascadeDelete
    }

    [AttributeUsage(AttributeTargets.Property)]
    public abstract class RelationshipAttribute : IgnoreAttribute
    {
        public CascadeOperation CascadeOperations { get; set; }
    }

    public class OneToOneAttribute : RelationshipAttribute
    {
    }

    public class ManyToOneAttribute : RelationshipAttribute
    {
    }

    public class OneToManyAttribute : RelationshipAttribute
    {
    }

    /// <summary>The list or object is kept as JSON text in the named string property.</summary>
    public class TextBlobAttribute : RelationshipAttribute
    {
        public TextBlobAttribute(string textProperty)
        {
            TextProperty = textProperty;
        }

        public string TextProperty { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ForeignKeyAttribute : IndexedAttribute
    {
        public ForeignKeyAttribute(Type foreignType)
        {
            ForeignType = foreignType;
        }

        public Type ForeignType { get; }
    }
}
