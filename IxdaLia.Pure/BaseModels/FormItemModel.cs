namespace IxdaLia.Pure.BaseModels
{
    /// <summary>
    /// multipart/form-data 表单项
    /// </summary>
    public class FormItemModel
    {
        /// <summary>
        /// 表单项名称
        /// </summary>
        public string Key { get; set; } = string.Empty;

        /// <summary>
        /// 文本值，非文件时使用
        /// </summary>
        public string? Value { get; set; }

        /// <summary>
        /// 是否为文件
        /// </summary>
        public bool IsFile { get; set; }

        /// <summary>
        /// 文件名，文件时使用
        /// </summary>
        public string? FileName { get; set; }

        /// <summary>
        /// 文件内容，文件时使用
        /// </summary>
        public byte[]? FileContent { get; set; }
    }
}
