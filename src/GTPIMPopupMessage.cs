/*
 * Adds a window title to an IM message and serializes it together with the base fields under the
 * key "Title". CreateIMPopupMessage fills recipients, content, title and catalog in a single call.
 */
using System;
using System.Text;
using System.Runtime.Serialization;

namespace VALRELIO.Runtime.Messaging
{
    /// <summary>
    /// 弹出新消息对话框
    /// </summary>
    [Serializable]
    public class GTPIMPopupMessage : GTPIMMessage, ISerializable
    {
        private string _title;

        /// <summary>
        /// Leaves Title null until it is set.
        /// </summary>
        public GTPIMPopupMessage()
        { }

        /// <summary>
        /// 新消息窗体标题
        /// </summary>
        public string Title { get { return _title; } set { _title = value; } }

        /// <summary>
        /// 构造GTPIMPopupMessage对象
        /// </summary>
        /// <param name="to">接收人ID </param>
        /// <param name="content">消息内容 </param>
        /// <param name="title">新消息窗体 标题</param>
        /// <param name="catalog">消息模块标识</param>
        public static GTPIMPopupMessage CreateIMPopupMessage(long[] to, string content, string title, string catalog)
        {
            GTPIMPopupMessage popMsg = new GTPIMPopupMessage();

            // to must not be null; each id, duplicates included, goes to To.Add in array order,
            // and an empty array adds no recipients.
            foreach (var key in to)
            {
                popMsg.To.Add(key);
            }

            popMsg.Content = content;

            popMsg.Title =title;

            popMsg.Catalog=catalog;

            return popMsg;
        }

        #region ISerializable 成员

        /// <summary>
        /// Base fields are read first; the "Title" key must match the one written in GetObjectData.
        /// </summary>
        protected GTPIMPopupMessage(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this._title = info.GetString("Title");
        }

        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Calls the inherited GetObjectData for the base fields, then appends Title.
            GetObjectData(info, context);
            info.AddValue("Title", _title);
        }

        #endregion
    }
}
