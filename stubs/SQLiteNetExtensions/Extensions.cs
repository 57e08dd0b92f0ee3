// Stand-in for SQLiteNetExtensions' read and write operations, written from the app's calls: the
// OneToMany children of a row are read, inserted, updated and pruned with it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SQLiteNetExtensions.Extensions
{
    public static class ReadOperations
    {
        /// <summary>
        /// Every row of T, each with its OneToMany children loaded.
        /// </summary>
        public static List<T> GetAllWithChildren<T>(this SQLiteConnection scConnection) where T : new()
        {
            List<T> lstRows = scConnection.Table<T>().ToList();

            foreach (T tRow in lstRows)
            {
                foreach (PropertyInfo piChildren in Relationships.OneToMany(typeof(T)))
                {
                    TableMapping tmChild = scConnection.GetMapping(Relationships.ChildType(piChildren));
                    TableMapping.Column colKey = Relationships.ForeignKey(tmChild, typeof(T));

                    IList lstChildren = (IList)Activator.CreateInstance(piChildren.PropertyType);
                    foreach (object objChild in scConnection.Query(tmChild, "select * from \"" + tmChild.TableName + "\" where \"" + colKey.Name + "\" = ?", Relationships.PrimaryKey(scConnection, tRow)))
                    {
                        lstChildren.Add(objChild);
                    }

                    piChildren.SetValue(tRow, lstChildren);
                }
            }

            return lstRows;
        }
    }

    public static class WriteOperations
    {
        /// <summary>
        /// Inserts the row, then its OneToMany children under its new key.
        /// </summary>
        public static void InsertWithChildren(this SQLiteConnection scConnection, object objElement)
        {
            scConnection.RunInTransaction(() =>
            {
                scConnection.Insert(objElement);
                WriteChildren(scConnection, objElement);
            });
        }

        /// <summary>
        /// Updates the row, writes its OneToMany children and deletes the stored children that are
        /// no longer in its collections.
        /// </summary>
        public static void UpdateWithChildren(this SQLiteConnection scConnection, object objElement)
        {
            scConnection.RunInTransaction(() =>
            {
                scConnection.Update(objElement);
                WriteChildren(scConnection, objElement);
            });
        }

        private static void WriteChildren(SQLiteConnection scConnection, object objElement)
        {
            Type typParent = objElement.GetType();
            object objParentKey = Relationships.PrimaryKey(scConnection, objElement);

            foreach (PropertyInfo piChildren in Relationships.OneToMany(typParent))
            {
                TableMapping tmChild = scConnection.GetMapping(Relationships.ChildType(piChildren));
                TableMapping.Column colKey = Relationships.ForeignKey(tmChild, typParent);
                List<object> lstKept = new List<object>();

                foreach (object objChild in (IEnumerable)piChildren.GetValue(objElement) ?? new object[0])
                {
                    colKey.SetValue(objChild, objParentKey);

                    // A child without a key of its own is new; one with a key replaces its row.
                    object objChildKey = tmChild.PK.GetValue(objChild);
                    if (objChildKey == null || objChildKey.Equals(Activator.CreateInstance(tmChild.PK.ColumnType)))
                        scConnection.Insert(objChild);
                    else
                        scConnection.InsertOrReplace(objChild);

                    lstKept.Add(tmChild.PK.GetValue(objChild));
                }

                foreach (object objStored in scConnection.Query(tmChild, "select * from \"" + tmChild.TableName + "\" where \"" + colKey.Name + "\" = ?", objParentKey))
                {
                    if (!lstKept.Contains(tmChild.PK.GetValue(objStored)))
                        scConnection.Delete(objStored);
                }
            }
        }
    }

    internal static class Relationships
    {
        public static IEnumerable<PropertyInfo> OneToMany(Type typParent)
        {
            return typParent.GetProperties().Where(pi => pi.GetCustomAttribute<OneToManyAttribute>() != null);
        }

        public static Type ChildType(PropertyInfo piChildren)
        {
            return piChildren.PropertyType.GetGenericArguments()[0];
        }

        /// <summary>
        /// The child's column marked ForeignKey(parent), else the one named after the parent.
        /// </summary>
        public static TableMapping.Column ForeignKey(TableMapping tmChild, Type typParent)
        {
            foreach (TableMapping.Column colColumn in tmChild.Columns)
            {
                PropertyInfo piColumn = tmChild.MappedType.GetProperty(colColumn.PropertyName);
                if (piColumn?.GetCustomAttribute<ForeignKeyAttribute>()?.ForeignType == typParent)
                    return colColumn;
            }

            return tmChild.FindColumnWithPropertyName(typParent.Name + "ID");
        }

        public static object PrimaryKey(SQLiteConnection scConnection, object objRow)
        {
            return scConnection.GetMapping(objRow.GetType()).PK.GetValue(objRow);
        }
    }
}
