using MViewer.Connection.Models;

namespace MViewer.Base
{
    /// <summary>
    /// Представление, не привязанное к типу модели.
    /// </summary>
    public interface IViewModel
    {
    }

    /// <summary>
    /// Интерфейс представления только для чтения.
    /// Используется для элементов, которые могут использоваться только для получения данных из модели без их обработки
    /// </summary>
    /// <typeparam name="TModel"></typeparam>
    public interface IReadOnlyViewModel<out TModel> : IViewModel where TModel : IModel
    {
        /// <summary>
        /// Read-only access; changes made through the view model do not reach the model until
        /// ChangeModel is called on the writable interface.
        /// </summary>
        TModel Model { get; }
    }

    /// <summary>
    /// Интерфейс представления, которое предоставляет доступ к модели данных и возможность перезаписывать её объектом
    /// </summary>
    /// <typeparam name="TModel"></typeparam>
    public interface IViewModel<out TModel> : IReadOnlyViewModel<TModel>
        where TModel : IModel
    {
        /// <summary>
        /// Перезаписать объект модели текущим объектом
        /// </summary>
        public void ChangeModel();

        /// <summary>
        /// Перезаписать текущий объект объектом модели
        /// </summary>
        public void RevertModel();
    }
}
