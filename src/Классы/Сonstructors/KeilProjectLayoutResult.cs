/*
 * Immutable outcome of one layout attempt: a success flag, the template name used for logging, and
 * the parameters found. Success and Failed are the only ways to build it. Failed always carries an
 * empty list, and a null list passed to Success also becomes empty, so Parameters is never null.
 */
using System;
using System.Collections.Generic;
using MViewer.Классы.Дерево;
using MViewer.Классы.Устройство;
using MViewer.Классы.Устройство.Параметр;
using MViewer.Конструктор.Models;

namespace MViewer.Классы.Сonstructors
{
    internal sealed class KeilProjectLayoutResult
    {
        private KeilProjectLayoutResult(bool isSuccess, string templateName, IReadOnlyList<Parameter> parameters)
        {
            IsSuccess = isSuccess;
            TemplateName = templateName;
            Parameters = parameters ?? Array.Empty<Parameter>();
        }

        public bool IsSuccess { get; }

        public string TemplateName { get; }

        public IReadOnlyList<Parameter> Parameters { get; }

        public static KeilProjectLayoutResult Success(string templateName, IReadOnlyList<Parameter> parameters)
        {
            return new KeilProjectLayoutResult(true, templateName, parameters);
        }

        public static KeilProjectLayoutResult Failed(string templateName)
        {
            return new KeilProjectLayoutResult(false, templateName, Array.Empty<Parameter>());
        }
    }
}
