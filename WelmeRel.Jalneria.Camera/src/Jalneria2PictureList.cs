/*
 * Wraps a CPIC sentence whose third field is "D01" as a picture-list reply and reads its piece
 * count, piece number and list text into read-only properties. The type only parses: building a
 * sentence from it throws.
 */
using System;
using Privitix.Nmea;

namespace WelmeRel.Jalneria.Camera
{
    /// <summary>
    /// 在2011年07月01号通讯协议（宽高640*480）.pdf的3.3.3.6节：文件接收反馈包（picfreq）
    /// 的查找图片列表被称作图片列表获取响应包，
    /// 即：$CPIC,<TagAndLen>,01,D01[,<V1>,<V2>,<V3>]*hh[<CR><LF>]
    /// <V1>: 剩余图片列表分包数(0~9999)
    /// <V2>: 当前图片列表帧请求序号（从1开始）
    /// <V3>: 当前图片列表信息
    /// 格式：<File_Name>,<File_Time><File_Size>|…图片含有第一包则必须包含最后一包。（注：图片列表包，有可能会有只返回空白的串，当查找图片结束时，也是返回空白串，但GPSLOG结构数据非空，具体处理请看4.2节）
    /// 举例： （是第3包，共6包，后面文件名已经省略）
    /// $CPIC,272,01,D01,2,3,0000831211.png,081101094334,30547|0009930101.png,081101093538,191447*78
    /// </summary>
    public class Jalneria2PictureList : NmeaBase
    {
        /// <summary>
        /// 是否图片列表响应正文
        /// </summary>
        public static bool IsPictureListData(Jalneria2Sentence meiSen)
        {
            // The cast to object makes the null test use reference comparison, so a null sentence
            // returns false before GetField is called.
            return (((object)meiSen != null) && (meiSen.GetField(2) == "D01"));
        }
        private int m_iTotalPieces = 0;
        public int TotalPieces
        {
            get { return m_iTotalPieces; }
        }

        /// <summary>
        /// Stays -1 until ParseSentence has run.
        /// </summary>
        private int m_iCurrentIndex = -1;
        public int CurrentIndex
        {
            get { return m_iCurrentIndex; }
        }

        private string m_strPictureList = null;
        public string PictureListData
        {
            get { return m_strPictureList; }
        }

        public Jalneria2PictureList(Jalneria2Sentence sentence)
            : base(sentence)
        { }

        /// <summary>
        /// Throws every time, so this type cannot be turned back into a sentence.
        /// </summary>
        protected override Sentence BuildSentence()
        {
            throw new NotImplementedException("Jalneria2PictureList.BuildSentence() The method or operation is not implemented.");
        }

        protected override void ParseSentence(Sentence sentence)
        {
            // int.Parse throws if field 3 or field 4 is empty or not numeric.
            m_iTotalPieces = int.Parse(sentence.GetField(3));

            m_iCurrentIndex = int.Parse(sentence.GetField(4));

            // The '|' signs between list entries become '*' in PictureListData.
            m_strPictureList = sentence.GetField(5).Replace('|','*');
        }
    }
}
