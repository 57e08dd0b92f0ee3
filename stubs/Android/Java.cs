// Stand-in for the Java classes Mono.Android binds that the Android head uses.
using System.Collections.Generic;

namespace Java.Lang
{
    /// <summary>
    /// Base of every bound Java object; here it holds no Java peer.
    /// </summary>
    public class Object : System.IDisposable
    {
        public void Dispose()
        {
        }
    }
}

namespace Java.Util
{
    public interface IIterable : System.IDisposable
    {
        IIterator Iterator();
    }

    public interface IIterator : System.IDisposable
    {
        bool HasNext { get; }
        Java.Lang.Object Next();
    }

    /// <summary>
    /// A Java collection over a .NET list.
    /// </summary>
    internal class ListIterable : Java.Lang.Object, IIterable, IIterator
    {
        private readonly IList<Java.Lang.Object> m_lstItems;
        private int m_intNext;

        public ListIterable(IList<Java.Lang.Object> lstItems)
        {
            m_lstItems = lstItems;
        }

        public IIterator Iterator()
        {
            return new ListIterable(m_lstItems);
        }

        public bool HasNext => m_intNext < m_lstItems.Count;

        public Java.Lang.Object Next()
        {
            return m_lstItems[m_intNext++];
        }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public string AbsolutePath { get; }

        public File(string strPath)
        {
            AbsolutePath = System.IO.Path.GetFullPath(strPath);
        }

        public File(File fDirectory, string strName) : this(System.IO.Path.Combine(fDirectory.AbsolutePath, strName))
        {
        }
    }
}
