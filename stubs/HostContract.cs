// Stand-in for the host program's add-on contract: the host that loads the mail action is not on
// these machines, so these are plain versions of the types the add-on is handed and implements.
using System;
using System.ComponentModel;

namespace Mivolix.Action
{
    /// <summary>
    /// ホストが読み込むアクションです。
    /// </summary>
    public interface IAction
    {
        Guid Id { get; set; }

        Guid TypeId { get; }

        string Name { get; set; }

        event ProgressChangedEventHandler ProgressChanged;

        void DoAction();

        void AddFile(IFileInfo fileInfo);

        void Save(string fileName);
    }

    /// <summary>
    /// ホストがアクションに渡すファイルです。
    /// </summary>
    public interface IFileInfo
    {
        string FileName { get; }
    }

    /// <summary>
    /// パスだけを持つIFileInfoです。
    /// </summary>
    public class ActionFile : IFileInfo
    {
        string _fileName;

        public ActionFile(string fileName)
        {
            _fileName = fileName;
        }

        public string FileName
        {
            get { return _fileName; }
        }
    }

    /// <summary>
    /// アクションの実行に失敗したことを表します。
    /// </summary>
    public class ActionException : Exception
    {
        public ActionException(string message)
            : base(message)
        {
        }

        public ActionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
