namespace MViewer.WriteParameters
{
    /// <summary>
    /// Определяет, откуда браются целевые значения.
    /// </summary>
    public enum WriteValueSource
    {
        /// <summary> Текущие значения в памяти (после редактирования).</summary>
        Current,
        
        /// <summary> Значения «по умолчанию» из файла настроек.</summary>
        Factory
    }
}
