// Stand-in for SQLiteNetExtensions.Async (not served here): loads and saves objects with their related
// rows over sqlite-net, following [ForeignKey], [OneToOne], [ManyToOne], [OneToMany] and [TextBlob];
// recursive calls go on into a relation only when its CascadeOperations allow the read or the insert.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SQLiteNetExtensionsAsync.Extensions
{
    public static class AsyncExtensions
    {
        public static Task<List<T>> GetAllWithChildrenAsync<T>(this SQLiteAsyncConnection connection, Expression<Func<T, bool>> filter = null, bool recursive = false)
            where T : new()
        {
            return Locked(connection, c =>
            {
                var query = c.Table<T>();
                var rows = (filter == null ? query : query.Where(filter)).ToList();
                rows.ForEach(x => Relations.Load(c, x, recursive, null));
                return rows;
            });
        }

        public static Task InsertOrReplaceWithChildrenAsync(this SQLiteAsyncConnection connection, object element, bool recursive = false)
        {
            return InsertOrReplaceAllWithChildrenAsync(connection, new[] { element }, recursive);
        }

        public static Task InsertOrReplaceAllWithChildrenAsync(this SQLiteAsyncConnection connection, IEnumerable elements, bool recursive = false)
        {
            return Locked(connection, c =>
            {
                c.RunInTransaction(() =>
                {
                    foreach (var element in elements)
                        Relations.Save(c, element, recursive, false);
                });
                return 0;
            });
        }

        public static Task UpdateWithChildrenAsync(this SQLiteAsyncConnection connection, object element)
        {
            return Locked(connection, c =>
            {
                c.RunInTransaction(() => Relations.Save(c, element, false, true));
                return 0;
            });
        }

        private static Task<TResult> Locked<TResult>(SQLiteAsyncConnection connection, Func<SQLiteConnection, TResult> action)
        {
            return Task.Run(() =>
            {
                var c = connection.GetConnection();
                using (c.Lock())
                    return action(c);
            });
        }
    }

    internal static class Relations
    {
        private static IEnumerable<(PropertyInfo Property, RelationshipAttribute Attribute)> Of(Type type)
        {
            return type.GetRuntimeProperties()
                .Select(p => (p, p.GetCustomAttribute<RelationshipAttribute>(true)))
                .Where(x => x.Item2 != null);
        }

        /// <summary>
        /// This picks the first property whose [ForeignKey] names the target type. The library's
        /// relationship attributes can also name the key or inverse property explicitly, and this
        /// stub has no way to read such a name.
        /// </summary>
        private static PropertyInfo ForeignKey(Type owner, Type target)
        {
            return owner.GetRuntimeProperties()
                .FirstOrDefault(p => p.GetCustomAttribute<ForeignKeyAttribute>(true)?.ForeignType == target);
        }

        private static Type ItemType(PropertyInfo property)
        {
            var type = property.PropertyType;
            return type.IsArray ? type.GetElementType() : type.GetGenericArguments().FirstOrDefault() ?? type;
        }

        private static object Key(SQLiteConnection c, object element)
        {
            return c.GetMapping(element.GetType()).PK.GetValue(element);
        }

        private static void Set(PropertyInfo property, object target, object value)
        {
            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            property.SetValue(target, value == null ? null : Convert.ChangeType(value, type));
        }

        private static List<object> Children(SQLiteConnection c, Type childType, PropertyInfo foreignKey, object key)
        {
            var map = c.GetMapping(childType);
            var column = map.FindColumnWithPropertyName(foreignKey.Name).Name;
            return c.Query(map, $"SELECT * FROM \"{map.TableName}\" WHERE \"{column}\" = ?", key);
        }

        public static void Load(SQLiteConnection c, object element, bool recursive, object parent)
        {
            var type = element.GetType();
            foreach (var (property, attribute) in Of(type))
            {
                object value;
                if (attribute is TextBlobAttribute blob)
                {
                    var text = type.GetRuntimeProperty(blob.TextProperty).GetValue(element) as string;
                    property.SetValue(element, text == null ? null : JsonConvert.DeserializeObject(text, property.PropertyType));
                    continue;
                }
                var itemType = ItemType(property);
                var localKey = attribute is OneToManyAttribute ? null : ForeignKey(type, itemType);
                if (localKey != null)
                {
                    var key = localKey.GetValue(element);
                    value = parent != null && parent.GetType() == itemType && Equals(Key(c, parent), key) ? parent
                        : key == null ? null : c.Find(key, c.GetMapping(itemType));
                }
                else
                {
                    var rows = Children(c, itemType, ForeignKey(itemType, type), Key(c, element));
                    if (attribute is OneToOneAttribute)
                    {
                        value = rows.FirstOrDefault();
                    }
                    else
                    {
                        var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));
                        rows.ForEach(x => list.Add(x));
                        value = property.PropertyType.IsArray ? ToArray(list, itemType) : list;
                    }
                }
                property.SetValue(element, value);
                if (value == null || value == parent || !recursive || !attribute.CascadeOperations.HasFlag(CascadeOperation.CascadeRead))
                    continue;
                foreach (var child in value as IList ?? new[] { value })
                    Load(c, child, true, element);
            }
        }

        private static Array ToArray(IList list, Type itemType)
        {
            var array = Array.CreateInstance(itemType, list.Count);
            list.CopyTo(array, 0);
            return array;
        }

        /// <summary>Saves the element (replacing its row, or updating it), its parents first, then its children.</summary>
        public static void Save(SQLiteConnection c, object element, bool recursive, bool update)
        {
            var type = element.GetType();
            var relations = Of(type).ToList();
            var owned = new List<(PropertyInfo, RelationshipAttribute)>();
            foreach (var (property, attribute) in relations)
            {
                var value = property.GetValue(element);
                if (attribute is TextBlobAttribute blob)
                {
                    type.GetRuntimeProperty(blob.TextProperty).SetValue(element, value == null ? null : JsonConvert.SerializeObject(value));
                    continue;
                }
                var localKey = attribute is OneToManyAttribute ? null : ForeignKey(type, ItemType(property));
                if (localKey == null)
                {
                    owned.Add((property, attribute));
                    continue;
                }
                if (value == null)
                    continue;
                if (recursive && attribute.CascadeOperations.HasFlag(CascadeOperation.CascadeInsert))
                    Save(c, value, true, false);
                Set(localKey, element, Key(c, value));
            }

            var map = c.GetMapping(type);
            if (update)
                c.Update(element);
            else if (map.PK != null && map.PK.IsAutoInc && Equals(map.PK.GetValue(element), Activator.CreateInstance(map.PK.ColumnType)))
                c.Insert(element);
            else
                c.InsertOrReplace(element);

            foreach (var (property, attribute) in owned)
            {
                var value = property.GetValue(element);
                if (value == null)
                    continue;
                var childKey = ForeignKey(ItemType(property), type);
                foreach (var child in value as IList ?? new[] { value })
                {
                    Set(childKey, child, Key(c, element));
                    if (recursive && attribute.CascadeOperations.HasFlag(CascadeOperation.CascadeInsert))
                        Save(c, child, true, false);
                    else
                        c.Update(child);
                }
            }
        }
    }
}
