/*
 * Edits the list of bootloader projects for a settings dialog and tracks unsaved changes until
 * they are saved or cancelled. Projects is the bound collection, and every add or remove is
 * mirrored into a DynamicData source list. Adds, removes and project property changes (except
 * device and protocol selection) set HasChanged to true, and _resetChangeTracker sets it back to
 * false after a save or cancel. _itemsSnapshot holds the list as last saved: SaveSettings
 * refreshes it and writes the models to the bootloader ini file, CancelSettings restores it and
 * reverts each project. UpdateProjects replaces the whole list and then saves.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using DynamicData;
using DynamicData.Binding;
using Microsoft.Extensions.DependencyInjection;
using MoreLinq;
using MViewer.Bootloader.Model;
using MViewer.Bootloader.Services;
using MViewer.Core.Classes;
using MViewer.Core.Helpers;
using MViewer.Design;
using MViewer.Design.Dialogs;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Extensions;
using ReactiveUI.Validation.Helpers;

namespace MViewer.Bootloader.ViewModels.Settings;

public class SettingsViewModel : ReactiveValidationObject
{
    private readonly ObservableAsPropertyHelper<bool> _hasChanged;
    private ProjectViewModel? _selectedProject;

    /// <summary>
    /// C# locks are reentrant for the same thread, so UpdateProjects can hold this lock while
    /// DeleteProject and InsertProject take it again.
    /// </summary>
    private readonly object _lock = new();
    private readonly SourceList<ProjectViewModel> _itemsSource = new();

    /// <summary>
    /// The project list as of the last save; CancelSettings rebuilds Projects from it.
    /// </summary>
    private readonly List<ProjectViewModel> _itemsSnapshot = new();

    private readonly Subject<Unit> _resetChangeTracker = new();
    private readonly CompositeDisposable _disposables = new();

    /// <summary>
    /// Starts false and is true only while more than one project exists, so the delete command can
    /// never remove the last project.
    /// </summary>
    private BehaviorSubject<bool> CanDeleteProject { get; } = new(false);

    public ObservableCollection<ProjectViewModel> Projects { get; } = [];

    public SettingsViewModel(
        [FromKeyedServices(nameof(SettingsViewModel))] DialogManager dialogManager)
    {
        DialogManager = dialogManager;

        // Projects is still empty here, so both calls add nothing; the collection-change
        // subscription below keeps _itemsSource in step from now on.
        _itemsSource.AddRange(Projects);
        _itemsSnapshot.AddRange(Projects);

        CreateProjectCommand = ReactiveCommand.Create(CreateProject);
        DeleteProjectCommand = ReactiveCommand.Create<ProjectViewModel>(DeleteProject, CanDeleteProject);
        RenameProjectCommand = ReactiveCommand.Create<ProjectViewModel>(RenameProject);

        CancelSettingsCommand = ReactiveCommand.Create(CancelSettings);
        // Saving is allowed only while validation passes; NeedUpdate is raised afterwards for the
        // dialog's owner to read.
        SaveSettingsCommand = ReactiveCommand.Create(() =>
        {
            SaveSettings();

            NeedUpdate = true;
        }, this.IsValid());

        Projects
            .ObserveCollectionChanges()
            .Subscribe(x =>
            {
                var args = x.EventArgs;

                if (args.NewItems is not null)
                {
                    _itemsSource.AddRange(args.NewItems.Cast<ProjectViewModel>());
                }

                if (args.OldItems is not null)
                {
                    _itemsSource.RemoveMany(args.OldItems.Cast<ProjectViewModel>());
                }

                // Recomputed after each change, e.g. two projects give true and removing one gives
                // false.
                CanDeleteProject.OnNext(Projects.Count > 1);
            })
            .DisposeWith(_disposables);

        // Emits true on any list change or on any project property change other than the two
        // selection properties; Publish and RefCount share one upstream subscription.
        var filter = _itemsSource
                    .Connect()
                    .AutoRefreshOnObservable(item => item
                         .Changed
                         .Where(x => x.PropertyName != nameof(ProjectViewModel.SelectedDevice))
                         .Where(x => x.PropertyName != nameof(DeviceViewModel.SelectedProtocol))
                         .Select(static _ => Unit.Default))
            .Publish()
            .RefCount()
            .ToCollection()
            .Select(_ => true);

        // HasChanged starts false, turns true on edits and drops to false on each reset;
        // DistinctUntilChanged suppresses repeated values.
        filter
            .Merge(_resetChangeTracker.Select(static _ => false))
            .StartWith([false])
            .DistinctUntilChanged()
            .ToProperty(this, x => x.HasChanged, out _hasChanged)
            .DisposeWith(_disposables);
    }

    [Reactive]
    public ProjectViewModel? SelectedProject
    {
        get => _selectedProject;
        set => this.RaiseAndSetIfChanged(ref _selectedProject, value);
    }

    public ICommand CreateProjectCommand { get; }
    public ICommand DeleteProjectCommand { get; }
    public ICommand RenameProjectCommand { get; }
    public ICommand CancelSettingsCommand { get; }
    public ICommand SaveSettingsCommand { get; }

    public DialogManager DialogManager { get; }

    public bool HasChanged => _hasChanged.Value;

    public bool NeedUpdate { get; set; }

    public void UpdateProjects(IReadOnlyList<ProjectModel> projectModels)
    {
        lock (_lock)
        {
            // Iterates over a copy because DeleteProject removes items from Projects during the
            // loop.
            foreach (var project in Projects.ToArray())
            {
                DeleteProject(project);

                project?.Dispose();
            }

            foreach (var projectModel in projectModels)
            {
                InsertProject(projectModel);
            }

            // With no models Projects is empty and the selection becomes null.
            SelectedProject = Projects.FirstOrDefault();

            SaveSettings();
        }
    }

    private void CreateProject()
    {
        // The number follows the count, so with two projects the new name ends in #3.
        InsertProject(new ProjectModel($"Новый проект #{Projects.Count + 1}"));
    }

    private void InsertProject(ProjectModel projectModel)
    {
        lock (_lock)
        {
            var projectViewModel = new ProjectViewModel(projectModel, DialogManager);

            // The new project goes right after the selected one, e.g. selected at index 1 inserts
            // at index 2, and then becomes the selection.
            if (SelectedProject is not null)
            {
                var index = Projects.IndexOf(SelectedProject) + 1;
                Projects.Insert(index, projectViewModel);
            }
            else
            {
                Projects.Add(projectViewModel);
            }

            SelectedProject = projectViewModel;
        }
    }

    private void DeleteProject(ProjectViewModel? project)
    {
        if (project is null)
        {
            return;
        }

        lock (_lock)
        {
            // Selects the previous neighbour: removing index 2 selects index 1, while removing
            // index 0 gives -1, clamped to 0, which is the item that followed.
            var index = Projects.IndexOf(project) - 1;

            Projects.Remove(project);

            SelectedProject = Projects.Count == 0
                ? null
                : Projects[Math.Max(0, index)];
        }
    }

    private void SaveSettings()
    {
        foreach (var item in Projects)
        {
            // Each project pushes its edits into its model before the list is compared and
            // written.
            item.ChangeModel();
        }

        if (!_itemsSnapshot.SequenceEqual(Projects, out _, out var projectsToDelete))
        {
            projectsToDelete.ForEach(static project => project.Dispose());
        }

        _itemsSnapshot.Clear();
        _itemsSnapshot.AddRange(Projects);

        // The file receives the models in the current list order.
        SaveFileService.SaveUniqueIniFile(_itemsSnapshot.Select(static x => x.Model)
            .ToList(), ProjectInformationHelper.BootLoaderIniFile);

        _resetChangeTracker.OnNext(Unit.Default);
    }

    private void CancelSettings()
    {
        lock (_lock)
        {
            // When the current list differs from the saved one, the projects the comparison
            // reports are disposed and the saved list is put back.
            if (!Projects.SequenceEqual(_itemsSnapshot, out _, out var projectsToDelete))
            {
                projectsToDelete.ForEach(static project => project.Dispose());

                Projects.Clear();
                Projects.AddRange(_itemsSnapshot);
            }

            foreach (var item in Projects)
            {
                item.RevertModel();
            }

            // Cancelling never leaves the dialog empty; CreateProject also selects the new
            // project.
            if (Projects.Count == 0)
            {
                CreateProject();
            }
            else if (SelectedProject is null)
            {
                SelectedProject = Projects.FirstOrDefault();
            }
        }

        _resetChangeTracker.OnNext(Unit.Default);
    }

    private void RenameProject(ProjectViewModel project)
    {
        // The dialog starts with the current name, and the project is renamed only on the success
        // callback, which also disposes the dialog's view model.
        var renameDialogViewModel = new RenameDialogViewModel("Переименование проекта", DialogManager) { Text = project.Name };

        DialogManager
           .CreateDialog(renameDialogViewModel)
           .WithSuccessCallback(() =>
            {
                project.Name = renameDialogViewModel.Text;

                renameDialogViewModel.Dispose();
            })
           .Show();
    }

    /// <summary>
    /// Subscriptions and subjects are disposed before the projects, so disposing projects raises no
    /// further change tracking.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _hasChanged.Dispose();
            _itemsSource.Dispose();
            _resetChangeTracker.Dispose();
            _disposables.Dispose();
            CanDeleteProject.Dispose();

            SelectedProject?.Dispose();
            Projects.ForEach(static x => x.Dispose());
        }

        base.Dispose(disposing);
    }
}
