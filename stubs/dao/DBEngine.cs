// Stand-in for the DAO 3.6 interop library (dao360.dll): forwards each call late-bound to the DAO
// engine's COM object (ProgID "DAO.DBEngine.36"), which is 32-bit only.
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace dao
{
    public enum CommitTransOptionsEnum
    {
        dbForceOSFlush = 1
    }

    public interface _DBEngine
    {
        // srcLocale also carries the source password, as ";PWD=...".
        void CompactDatabase(string srcName, string dstName, object dstLocale, object options, object srcLocale);
        Database OpenDatabase(string name, object options, object readOnly, object connect);
        void BeginTrans();
        void CommitTrans(int option);
    }

    public class DBEngine : _DBEngine
    {
        private readonly object engine;

        public DBEngine()
        {
            engine = Activator.CreateInstance(Type.GetTypeFromProgID("DAO.DBEngine.36", true));
        }

        public void CompactDatabase(string srcName, string dstName, object dstLocale, object options, object srcLocale)
        {
            Com.Call(engine, "CompactDatabase", srcName, dstName, dstLocale, options, srcLocale);
        }

        public Database OpenDatabase(string name, object options, object readOnly, object connect)
        {
            return new Database(Com.Call(engine, "OpenDatabase", name, options, readOnly, connect));
        }

        public void BeginTrans()
        {
            Com.Call(engine, "BeginTrans");
        }

        public void CommitTrans(int option)
        {
            Com.Call(engine, "CommitTrans", option);
        }
    }

    /// <summary>
    /// Database offers only Close here; the DAO interop's Database also has recordsets, table
    /// definitions and Execute.
    /// </summary>
    public class Database
    {
        private readonly object database;

        internal Database(object database)
        {
            this.database = database;
        }

        public void Close()
        {
            Com.Call(database, "Close");
        }
    }

    internal static class Com
    {
        public static object Call(object target, string name, params object[] args)
        {
            try
            {
                return target.GetType().InvokeMember(name, BindingFlags.InvokeMethod, null, target, args);
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }
    }
}
