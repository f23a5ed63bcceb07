/*
 * Builds a dashboard control from a registry entry name. It looks up the descriptor and picks a
 * construction path by the descriptor's display name. It then obtains a model, either the caller's
 * existing one or a new one made through the model initializer and added to the context's
 * Controls, and asks the matching injected view builder for a view. Finally it runs the
 * created-control initializer on the model and view. Any attempt that cannot produce both a model
 * and a view returns null, and a model added by that attempt is removed from Controls again.
 * Everything beyond this routing comes in as delegates at construction.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using MViewer.Классы.Пульт.Контролы;

namespace MViewer.Классы.Пульт
{
    public sealed class DashboardControlFactory
    {
        /// <summary>
        /// Resolves the name given to Create into a descriptor; an unknown name yields a null
        /// descriptor, which makes Create return null.
        /// </summary>
        private readonly ControlRegistry _registry;
        private readonly IDashboardContext _context;
        /// <summary>
        /// Called once for each successful build, with the view and model, just before Create
        /// returns; failed builds never reach it.
        /// </summary>
        private readonly Action<FrameworkElement, Класс_контрола> _createdControlInitializer;
        /// <summary>
        /// Consulted only when no existing model is supplied; returning false prevents a new model,
        /// which ends as a null result for the caller.
        /// </summary>
        private readonly Func<bool> _canCreateNewControl;
        /// <summary>
        /// Receives, by position: display name or signature override, default name or override,
        /// type, default height, default width, default color, x, y. A null return aborts creation
        /// without touching Controls.
        /// </summary>
        private readonly Func<string, string, Тип_контрола, double, double, Color, double, double, Класс_контрола> _modelInitializer;
        /// <summary>
        /// Takes a view name and the model's Тэг; CreateNamedSimpleControl wraps it to fit the
        /// model-based named path.
        /// </summary>
        private readonly Func<string, string, FrameworkElement> _buttonViewBuilder;
        private readonly Func<Класс_контрола, FrameworkElement> _textBoxViewBuilder;
        /// <summary>
        /// Builders taking a string receive only the model's Тэг and run through the
        /// CreateSimpleControl overload that rejects models without a tag. Builders taking
        /// Класс_контрола receive the whole model and also accept one with no tag.
        /// </summary>
        private readonly Func<string, FrameworkElement> _textIndicatorViewBuilder;
        /// <summary>
        /// Takes a view name and the whole model; the three numbered indicator entries share it and
        /// differ only by view name.
        /// </summary>
        private readonly Func<string, Класс_контрола, FrameworkElement> _indicatorViewBuilder;
        private readonly Func<string, FrameworkElement> _toggleButtonViewBuilder;
        private readonly Func<string, FrameworkElement> _toggleSwitchViewBuilder;
        private readonly Func<string, FrameworkElement> _switcherViewBuilder;
        private readonly Func<string, FrameworkElement> _offerViewBuilder;
        private readonly Func<string, FrameworkElement> _fungViewBuilder;
        private readonly Func<string, FrameworkElement> _pictureViewBuilder;
        private readonly Func<string, FrameworkElement> _dropDownListViewBuilder;
        private readonly Func<string, FrameworkElement> _unionListViewBuilder;
        private readonly Func<string, FrameworkElement> _signatureViewBuilder;
        private readonly Func<Класс_контрола, FrameworkElement> _arrowIndicatorViewBuilder;
        private readonly Func<Класс_контрола, FrameworkElement> _sliderViewBuilder;
        private readonly Func<Класс_контрола, FrameworkElement> _progressBarViewBuilder;
        private readonly Func<Класс_контрола, FrameworkElement> _tickBarViewBuilder;
        private readonly Func<Класс_контрола, FrameworkElement> _groupViewBuilder;
        private readonly Func<Класс_контрола, FrameworkElement> _bitGroupViewBuilder;
        private readonly Func<Класс_контрола, FrameworkElement> _phasePortraitViewBuilder;
        private readonly Func<Класс_контрола, FrameworkElement> _chartViewBuilder;
        private readonly Func<Класс_контрола, FrameworkElement> _animationViewBuilder;
        private readonly Func<Класс_контрола, FrameworkElement> _tableViewBuilder;
        private readonly Func<string, FrameworkElement> _systemCommandViewBuilder;
        private readonly Func<Класс_контрола, FrameworkElement> _excelViewBuilder;
        private readonly Func<string, FrameworkElement> _labelViewBuilder;
        /// <summary>
        /// Invoked only after a text indicator view has been built; no other case calls it, and
        /// failed builds do not.
        /// </summary>
        private readonly Action _ensureSystemTimeTimerStarted;

        public DashboardControlFactory(
            ControlRegistry registry,
            IDashboardContext context,
            Action<FrameworkElement, Класс_контрола> createdControlInitializer,
            Func<bool> canCreateNewControl,
            Func<string, string, Тип_контрола, double, double, Color, double, double, Класс_контрола> modelInitializer,
            Func<string, string, FrameworkElement> buttonViewBuilder,
            Func<Класс_контрола, FrameworkElement> textBoxViewBuilder,
            Func<string, FrameworkElement> textIndicatorViewBuilder,
            Func<string, Класс_контрола, FrameworkElement> indicatorViewBuilder,
            Func<string, FrameworkElement> toggleButtonViewBuilder,
            Func<string, FrameworkElement> toggleSwitchViewBuilder,
            Func<string, FrameworkElement> switcherViewBuilder,
            Func<string, FrameworkElement> offerViewBuilder,
            Func<string, FrameworkElement> fungViewBuilder,
            Func<string, FrameworkElement> pictureViewBuilder,
            Func<string, FrameworkElement> dropDownListViewBuilder,
            Func<string, FrameworkElement> unionListViewBuilder,
            Func<string, FrameworkElement> signatureViewBuilder,
            Func<Класс_контрола, FrameworkElement> arrowIndicatorViewBuilder,
            Func<Класс_контрола, FrameworkElement> sliderViewBuilder,
            Func<Класс_контрола, FrameworkElement> progressBarViewBuilder,
            Func<Класс_контрола, FrameworkElement> tickBarViewBuilder,
            Func<Класс_контрола, FrameworkElement> groupViewBuilder,
            Func<Класс_контрола, FrameworkElement> bitGroupViewBuilder,
            Func<Класс_контрола, FrameworkElement> phasePortraitViewBuilder,
            Func<Класс_контрола, FrameworkElement> chartViewBuilder,
            Func<Класс_контрола, FrameworkElement> animationViewBuilder,
            Func<Класс_контрола, FrameworkElement> tableViewBuilder,
            Func<string, FrameworkElement> systemCommandViewBuilder,
            Func<Класс_контрола, FrameworkElement> excelViewBuilder,
            Func<string, FrameworkElement> labelViewBuilder,
            Action ensureSystemTimeTimerStarted)
        {
            // Every dependency is mandatory. A null argument throws ArgumentNullException here, so
            // the rest of the class invokes these delegates without null checks.
            _registry = registry ?? throw new ArgumentNullException(nameof(registry));
            _context = context ?? throw new ArgumentNullException(nameof(context));
            _createdControlInitializer = createdControlInitializer ?? throw new ArgumentNullException(nameof(createdControlInitializer));
            _canCreateNewControl = canCreateNewControl ?? throw new ArgumentNullException(nameof(canCreateNewControl));
            _modelInitializer = modelInitializer ?? throw new ArgumentNullException(nameof(modelInitializer));
            _buttonViewBuilder = buttonViewBuilder ?? throw new ArgumentNullException(nameof(buttonViewBuilder));
            _textBoxViewBuilder = textBoxViewBuilder ?? throw new ArgumentNullException(nameof(textBoxViewBuilder));
            _textIndicatorViewBuilder = textIndicatorViewBuilder ?? throw new ArgumentNullException(nameof(textIndicatorViewBuilder));
            _indicatorViewBuilder = indicatorViewBuilder ?? throw new ArgumentNullException(nameof(indicatorViewBuilder));
            _toggleButtonViewBuilder = toggleButtonViewBuilder ?? throw new ArgumentNullException(nameof(toggleButtonViewBuilder));
            _toggleSwitchViewBuilder = toggleSwitchViewBuilder ?? throw new ArgumentNullException(nameof(toggleSwitchViewBuilder));
            _switcherViewBuilder = switcherViewBuilder ?? throw new ArgumentNullException(nameof(switcherViewBuilder));
            _offerViewBuilder = offerViewBuilder ?? throw new ArgumentNullException(nameof(offerViewBuilder));
            _fungViewBuilder = fungViewBuilder ?? throw new ArgumentNullException(nameof(fungViewBuilder));
            _pictureViewBuilder = pictureViewBuilder ?? throw new ArgumentNullException(nameof(pictureViewBuilder));
            _dropDownListViewBuilder = dropDownListViewBuilder ?? throw new ArgumentNullException(nameof(dropDownListViewBuilder));
            _unionListViewBuilder = unionListViewBuilder ?? throw new ArgumentNullException(nameof(unionListViewBuilder));
            _signatureViewBuilder = signatureViewBuilder ?? throw new ArgumentNullException(nameof(signatureViewBuilder));
            _arrowIndicatorViewBuilder = arrowIndicatorViewBuilder ?? throw new ArgumentNullException(nameof(arrowIndicatorViewBuilder));
            _sliderViewBuilder = sliderViewBuilder ?? throw new ArgumentNullException(nameof(sliderViewBuilder));
            _progressBarViewBuilder = progressBarViewBuilder ?? throw new ArgumentNullException(nameof(progressBarViewBuilder));
            _tickBarViewBuilder = tickBarViewBuilder ?? throw new ArgumentNullException(nameof(tickBarViewBuilder));
            _groupViewBuilder = groupViewBuilder ?? throw new ArgumentNullException(nameof(groupViewBuilder));
            _bitGroupViewBuilder = bitGroupViewBuilder ?? throw new ArgumentNullException(nameof(bitGroupViewBuilder));
            _phasePortraitViewBuilder = phasePortraitViewBuilder ?? throw new ArgumentNullException(nameof(phasePortraitViewBuilder));
            _chartViewBuilder = chartViewBuilder ?? throw new ArgumentNullException(nameof(chartViewBuilder));
            _animationViewBuilder = animationViewBuilder ?? throw new ArgumentNullException(nameof(animationViewBuilder));
            _tableViewBuilder = tableViewBuilder ?? throw new ArgumentNullException(nameof(tableViewBuilder));
            _systemCommandViewBuilder = systemCommandViewBuilder ?? throw new ArgumentNullException(nameof(systemCommandViewBuilder));
            _excelViewBuilder = excelViewBuilder ?? throw new ArgumentNullException(nameof(excelViewBuilder));
            _labelViewBuilder = labelViewBuilder ?? throw new ArgumentNullException(nameof(labelViewBuilder));
            _ensureSystemTimeTimerStarted = ensureSystemTimeTimerStarted ?? throw new ArgumentNullException(nameof(ensureSystemTimeTimerStarted));
        }

        /// <summary>
        /// Returns null when the registry does not know the name, when its display name has no
        /// case, when no model can be obtained, or when the view builder returns null. existing,
        /// when given, becomes the model and is never added to or removed from Controls; x and y
        /// only position a newly created model.
        /// </summary>
        public CreatedControl Create(string controlName, double x, double y, Класс_контрола existing = null)
        {
            var descriptor = _registry.GetByName(controlName);
            var createdControl = TryCreateSimpleControl(descriptor, x, y, existing);
            if (createdControl == null)
            {
                return null;
            }

            // Only a pair with both model and view reaches finalization, so the created-control
            // initializer never sees a half-built control.
            return FinalizeCreatedControl(createdControl, descriptor);
        }

        /// <summary>
        /// Dispatches on descriptor.DisplayName, not on the name passed to Create, so the registry
        /// decides which case applies. Each case chooses a view builder and optional overrides, and
        /// the builder's delegate type decides which CreateSimpleControl overload the compiler
        /// binds.
        /// </summary>
        private CreatedControl TryCreateSimpleControl(ControlDescriptor descriptor, double x, double y, Класс_контрола existing)
        {
            if (descriptor == null)
            {
                return null;
            }

            switch (descriptor.DisplayName)
            {
                // The plain entry builds exactly what the second numbered button builds: same view
                // name and default name, with the plain display name as the model's signature.
                case "Кнопка":
                    return CreateNamedSimpleControl(descriptor, existing, x, y, "Кнопка 2", _buttonViewBuilder, signatureOverride: "Кнопка", defaultNameOverride: "Кнопка 2");
                case "Кнопка 1":
                    return CreateNamedSimpleControl(descriptor, existing, x, y, "Кнопка 1", _buttonViewBuilder, signatureOverride: "Кнопка", defaultNameOverride: "Кнопка 1");
                case "Кнопка 2":
                    return CreateNamedSimpleControl(descriptor, existing, x, y, "Кнопка 2", _buttonViewBuilder, signatureOverride: "Кнопка", defaultNameOverride: "Кнопка 2");
                case "Текстовое поле":
                    // The text box builder takes the whole model, so this binds to the model-based
                    // overload, which accepts a model without a tag and names a new model with the
                    // signature override.
                    return CreateSimpleControl(descriptor, existing, x, y, _textBoxViewBuilder, signatureOverride: "Поле");
                case "Текстовый индикатор":
                    // The text indicator builder takes a string, so the tag-requiring overload
                    // runs, and the system time timer is started only once the view exists.
                    return CreateSimpleControl(descriptor, existing, x, y, _textIndicatorViewBuilder, _ensureSystemTimeTimerStarted);
                case "Индикатор 1":
                    return CreateNamedSimpleControl(descriptor, existing, x, y, "Индикатор 1", _indicatorViewBuilder, signatureOverride: "Индикатор", defaultNameOverride: "Индикатор 1");
                case "Индикатор 2":
                    return CreateNamedSimpleControl(descriptor, existing, x, y, "Индикатор 2", _indicatorViewBuilder, signatureOverride: "Индикатор", defaultNameOverride: "Индикатор 2");
                case "Индикатор 3":
                    return CreateNamedSimpleControl(descriptor, existing, x, y, "Индикатор 3", _indicatorViewBuilder, signatureOverride: "Индикатор", defaultNameOverride: "Индикатор 3");
                case "Кнопка с фиксацией":
                    return CreateSimpleControl(descriptor, existing, x, y, _toggleButtonViewBuilder);
                case "Тумблер":
                    return CreateSimpleControl(descriptor, existing, x, y, _toggleSwitchViewBuilder);
                case "Переключатель":
                    return CreateSimpleControl(descriptor, existing, x, y, _switcherViewBuilder);
                case "Выключатель":
                    return CreateSimpleControl(descriptor, existing, x, y, _offerViewBuilder);
                case "Грибок":
                    return CreateSimpleControl(descriptor, existing, x, y, _fungViewBuilder);
                case "Подпись":
                    return CreateSimpleControl(descriptor, existing, x, y, _signatureViewBuilder);
                case "Стрелочный":
                    // Configurators run only on a newly created model, before it is added to
                    // Controls; an existing model passed in keeps whatever range it already has.
                    return CreateSimpleControl(descriptor, existing, x, y, _arrowIndicatorViewBuilder, signatureOverride: "Стрелочный индикатор", modelConfigurator: control =>
                    {
                        control.Минимум = 0;
                        control.Максимум = 100;
                    });
                case "Слайдер":
                    // A new slider gets Минимум 0, Максимум 10, and Цена_деления and Шаг_кнопок of
                    // 1; an existing slider is left as it is.
                    return CreateSimpleControl(descriptor, existing, x, y, _sliderViewBuilder, modelConfigurator: control =>
                    {
                        control.Цена_деления = 1;
                        control.Шаг_кнопок = 1;
                        control.Максимум = 10;
                        control.Минимум = 0;
                    });
                case "Изображение":
                    return CreateSimpleControl(descriptor, existing, x, y, _pictureViewBuilder);
                case "Выпадающий список":
                    return CreateSimpleControl(descriptor, existing, x, y, _dropDownListViewBuilder);
                case "Список UNION":
                    return CreateSimpleControl(descriptor, existing, x, y, _unionListViewBuilder);
                case "Прогрессбар":
                    // A new progress bar gets the range 0 to 100 and a white Цвет_сетки.
                    return CreateSimpleControl(descriptor, existing, x, y, _progressBarViewBuilder, modelConfigurator: control =>
                    {
                        control.Цвет_сетки = Colors.White;
                        control.Минимум = 0;
                        control.Максимум = 100;
                    });
                case "Линейка":
                    return CreateSimpleControl(descriptor, existing, x, y, _tickBarViewBuilder, modelConfigurator: control =>
                    {
                        control.Минимум = 0;
                        control.Максимум = 10;
                    });
                case "Группа":
                    return CreateSimpleControl(descriptor, existing, x, y, _groupViewBuilder);
                case "Битовая группа":
                    return CreateSimpleControl(descriptor, existing, x, y, _bitGroupViewBuilder, modelConfigurator: control =>
                    {
                        // The collection is created only when the model initializer left it null,
                        // so items already present are kept and the view builder never receives a
                        // null collection.
                        if (control.Элементы_битовой_группы == null)
                        {
                            control.Элементы_битовой_группы = new ObservableCollection<Элемент_битовой_группы>();
                        }
                    });
                case "Фазовый портрет":
                    return CreateSimpleControl(descriptor, existing, x, y, _phasePortraitViewBuilder);
                case "График":
                    return CreateSimpleControl(descriptor, existing, x, y, _chartViewBuilder);
                case "Анимация":
                    return CreateSimpleControl(descriptor, existing, x, y, _animationViewBuilder);
                case "Таблица":
                    return CreateSimpleControl(descriptor, existing, x, y, _tableViewBuilder);
                case "Системная команда":
                    return CreateSimpleControl(descriptor, existing, x, y, _systemCommandViewBuilder);
                case "Ключи Excel":
                    return CreateSimpleControl(descriptor, existing, x, y, _excelViewBuilder);
                case "Строка":
                    return CreateSimpleControl(descriptor, existing, x, y, _labelViewBuilder);
                // A display name without a case yields null, so a new registry entry also needs a
                // case here before it can be created.
                default:
                    return null;
            }
        }

        private CreatedControl CreateNamedSimpleControl(
            ControlDescriptor descriptor,
            Класс_контрола existing,
            double x,
            double y,
            string viewName,
            Func<string, string, FrameworkElement> viewBuilder,
            string signatureOverride = null,
            string defaultNameOverride = null)
        {
            // Adapts a two-string builder to the model-based named overload. The second string
            // becomes the model's Тэг, read through ?. so a null model yields null instead of
            // throwing; the callee rejects models without a tag before invoking the builder
            // anyway.
            return CreateNamedSimpleControl(
                descriptor,
                existing,
                x,
                y,
                viewName,
                new Func<string, Класс_контрола, FrameworkElement>((name, model) => viewBuilder(name, model?.Тэг)),
                signatureOverride,
                defaultNameOverride);
        }

        private CreatedControl CreateNamedSimpleControl(
            ControlDescriptor descriptor,
            Класс_контрола existing,
            double x,
            double y,
            string viewName,
            Func<string, Класс_контрола, FrameworkElement> viewBuilder,
            string signatureOverride = null,
            string defaultNameOverride = null)
        {
            // The signature and default-name overrides affect only a newly created model; an
            // existing model keeps its names.
            var model = EnsureSimpleControlModel(descriptor, existing, x, y, signatureOverride, defaultNameOverride);
            // Named widgets require a tag; a model without one is rejected, and one just added to
            // the panel's collection is removed from it again.
            if (model?.Тэг == null)
            {
                return DiscardNewModel(model, existing);
            }

            // The view name distinguishes variants that share one builder, such as the three
            // numbered indicators.
            var view = viewBuilder(viewName, model);
            if (view == null)
            {
                return DiscardNewModel(model, existing);
            }

            return new CreatedControl(model, view, descriptor);
        }

        private CreatedControl CreateSimpleControl(
            ControlDescriptor descriptor,
            Класс_контрола existing,
            double x,
            double y,
            Func<Класс_контрола, FrameworkElement> viewBuilder,
            Action afterCreate = null,
            Action<Класс_контрола> modelConfigurator = null,
            string signatureOverride = null)
        {
            // Model-based path: a model without a tag is accepted, the optional configurator
            // shapes only a new model, and afterCreate runs only once the view exists.
            var model = EnsureSimpleControlModel(descriptor, existing, x, y, signatureOverride, modelConfigurator: modelConfigurator);
            if (model == null)
            {
                // A null model here means nothing was added to Controls, so there is nothing to
                // discard.
                return null;
            }

            var view = viewBuilder(model);
            if (view == null)
            {
                return DiscardNewModel(model, existing);
            }

            // Runs after the view builder has succeeded and before Create finalizes the control.
            afterCreate?.Invoke();
            return new CreatedControl(model, view, descriptor);
        }

        private CreatedControl CreateSimpleControl(
            ControlDescriptor descriptor,
            Класс_контрола existing,
            double x,
            double y,
            Func<string, FrameworkElement> viewBuilder,
            Action afterCreate = null)
        {
            // Tag-based path: the registry's display and default names are used unchanged, no
            // configurator is applied, and the builder gets only the Тэг string.
            var model = EnsureSimpleControlModel(descriptor, existing, x, y);
            // This also rejects a caller's existing model that has no tag; DiscardNewModel removes
            // the model from Controls only when this call created it.
            if (model?.Тэг == null)
            {
                return DiscardNewModel(model, existing);
            }

            var view = viewBuilder(model.Тэг);
            if (view == null)
            {
                return DiscardNewModel(model, existing);
            }

            afterCreate?.Invoke();
            return new CreatedControl(model, view, descriptor);
        }

        /// <summary>
        /// Returns existing unchanged when it is given, without configuring or adding it. Otherwise
        /// a new model is made only when _canCreateNewControl() allows it and Controls exists. If
        /// either check fails, or the initializer returns null, the result is null and Controls is
        /// untouched.
        /// </summary>
        private Класс_контрола EnsureSimpleControlModel(
            ControlDescriptor descriptor,
            Класс_контрола existing,
            double x,
            double y,
            string signatureOverride = null,
            string defaultNameOverride = null,
            Action<Класс_контрола> modelConfigurator = null)
        {
            var control = existing;
            // The && short-circuits, so _canCreateNewControl is not even called when an existing
            // model is supplied.
            if (control == null && _canCreateNewControl() && _context.Controls != null)
            {
                // The delegate's parameters are unnamed, so these positions fix their meaning:
                // height comes before width, and x and y come last.
                control = _modelInitializer(
                    signatureOverride ?? descriptor.DisplayName,
                    defaultNameOverride ?? descriptor.DefaultName,
                    descriptor.Type,
                    descriptor.DefaultHeight,
                    descriptor.DefaultWidth,
                    descriptor.DefaultColor,
                    x,
                    y);
                if (control != null)
                {
                    // Configuring before Add means the model enters Controls with its defaults
                    // already set.
                    modelConfigurator?.Invoke(control);
                    _context.Controls.Add(control);
                }
            }

            return control;
        }

        /// <summary>
        /// Undoes EnsureSimpleControlModel's Add. A non-null model with no existing one can only
        /// come from that method's creating branch, which also added it, so it is removed; a
        /// caller's existing model stays. It always returns null, so callers can return its result
        /// directly.
        /// </summary>
        private CreatedControl DiscardNewModel(Класс_контрола model, Класс_контрола existing)
        {
            if (model != null && existing == null)
            {
                _context.Controls.Remove(model);
            }

            return null;
        }

        /// <summary>
        /// Repeats the null guard on model and view, then runs the created-control initializer. The
        /// result must carry a descriptor, so the one looked up in Create is attached if the built
        /// control has none.
        /// </summary>
        private CreatedControl FinalizeCreatedControl(CreatedControl createdControl, ControlDescriptor descriptor)
        {
            if (createdControl?.Model == null || createdControl.View == null)
            {
                return null;
            }

            _createdControlInitializer(createdControl.View, createdControl.Model);

            if (createdControl.Descriptor != null)
            {
                return createdControl;
            }

            return new CreatedControl(createdControl.Model, createdControl.View, descriptor);
        }
    }
}
