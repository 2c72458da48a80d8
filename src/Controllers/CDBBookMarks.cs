/*
 * Keeps a list of bookmarks in memory, backed by an XML file. The constructor loads the file if it
 * exists, callers read and change the list through BookMarks, and SerializeList writes the whole
 * list back.
 */
using WinPlayWPF.Models;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace WinPlayWPF.Controllers
{
    class CDBBookMarks
    {
        /// <summary>
        /// Starts empty, so a missing file leaves an empty list.
        /// </summary>
        List<CBookMark> lst;
        string strXMLFile;
        /// <summary>
        /// 构造函数,创建并填充列表内容
        /// </summary>
        public CDBBookMarks(string strXMLFileIn)
        {
            lst = new List<CBookMark>();
            strXMLFile = strXMLFileIn;
            DeserializeList();
        }
        /// <summary>
        /// 将列表写至XML文件
        /// </summary>
        public void SerializeList()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(List<CBookMark>));
            // StreamWriter replaces the file's contents on each call, so the file holds just the
            // current list.
            using (StreamWriter writer = new StreamWriter(strXMLFile))
            {
                serializer.Serialize(writer, lst);
            }
        }
        /// <summary>
        /// 从XML文件恢复列表
        /// </summary>
        private void DeserializeList()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(List<CBookMark>));
            if (File.Exists(strXMLFile) == true)
            {
                using (StreamReader reader = new StreamReader(strXMLFile))
                {
                    // Replaces the empty list from the constructor; malformed XML makes
                    // Deserialize throw out of the constructor.
                    lst = serializer.Deserialize(reader) as List<CBookMark>;
                }
            }
        }
        public List<CBookMark> BookMarks
        {
            get
            {
                // Returns the list itself, so callers' changes are what SerializeList writes.
                return lst;
            }
        }
    }
}
