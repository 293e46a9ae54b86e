namespace Com.Zenvelin.Utils
{
    /// <summary>
    /// 按文件头判断的文件类型
    /// </summary>
    public enum FileType
    {
        UNKOWN,
        /// <summary>
        /// %PDF
        /// </summary>
        PDF,
        /// <summary>
        /// OOXML(zip包)：docx/xlsx/pptx
        /// </summary>
        OFFICE,
        /// <summary>
        /// 含WordDocument流的复合文档(doc)
        /// </summary>
        DOC,
        /// <summary>
        /// 其它复合文档(OLE)
        /// </summary>
        OLE,
        /// <summary>
        /// 未判断或不支持的类型
        /// </summary>
        NotSupport,
    }
}
