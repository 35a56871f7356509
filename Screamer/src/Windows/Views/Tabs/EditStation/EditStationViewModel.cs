/*
 * Backs the edit-station tab by copying the station's title, website, tags and stream sources into
 * editable string properties and checking them against data-annotation attributes as they change.
 * Each validating setter calls FormUpdated, which re-raises the four error-text properties and
 * makes SaveCommand re-query whether it can run, so SaveCommand must exist before any such setter
 * runs. Save validates every property again and then applies SaveUserStation.Validate. Only when
 * both checks pass does it hand the values to the user station model and close the tab. The
 * parameterless constructor fills the form with sample data over designer models.
 */
using Microsoft.Toolkit.Mvvm.ComponentModel;
using Microsoft.Toolkit.Mvvm.Input;
using Screamer.Core.ApplicationModels;
using Screamer.Core.Models;
using Screamer.Core.Services.Stations.Providers.UserStations.Commands;
using Screamer.Core.Validation;
using Screamer.Windows.Core.ApplicationModels;
using Screamer.Windows.Resources.Fonts;
using Screamer.Windows.Views.DesignTime;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using Tab = Screamer.Windows.Core.ApplicationModels.Tab;

namespace Screamer.Windows.Views.Tabs.EditStation;

public class EditStationViewModel : ObservableValidator, ITabViewModel
{
    private readonly ITabModel tabModel;
    private readonly IUserStationModel userStationModel;

    // Commands

    public IAsyncRelayCommand CancelCommand { get; }
    public IAsyncRelayCommand DeleteCommand { get; }
    public IAsyncRelayCommand SaveCommand { get; }

    // Properties

    public string DisplayName { get; } = "Edit station";
    public string Icon { get; } = IcoMoon.Quill;
    public Tab Tab { get; }
    public Station Station { get; }

    /// <summary>
    /// Gets or sets the background color or brush of the stream form.
    /// </summary>
    public Brush? Background { get; set; }

    /// <summary>
    /// Checked only through the setter or by ValidateAllProperties; the runtime constructor writes
    /// the backing field directly, so a loaded title is not checked until Save runs.
    /// </summary>
    [Required(AllowEmptyStrings = false, ErrorMessage = "Please enter a title")]
    [MaxLength(200, ErrorMessage = "Please enter a shorter title")]
    public string Title
    {
        get => this.title;
        set
        {
            // Passing true validates the new value against the attributes above, so HasErrors and
            // GetErrors are current before FormUpdated reads them.
            SetProperty(ref this.title, value, true);
            this.FormUpdated();
        }
    }

    private string title = string.Empty;

    [Required(AllowEmptyStrings = false, ErrorMessage = "Please enter a website URL")]
    [WebsiteUrl(ErrorMessage = "Please enter a valid website URL")]
    public string WebsiteUrl
    {
        get => this.websiteUrl;
        set
        {
            SetProperty(ref this.websiteUrl, value, true);
            this.FormUpdated();
        }
    }

    private string websiteUrl = string.Empty;

    /// <summary>
    /// Gets or sets the comma-separated string of tags.
    /// </summary>
    public string Tags
    {
        get => this.tags;
        // Unlike the other setters, this one does not call FormUpdated, so a tags edit alone
        // refreshes neither TagsError nor whether Save is enabled.
        set => SetProperty(ref this.tags, value, true);
    }

    private string tags = "User";

    [Required(AllowEmptyStrings = false, ErrorMessage = "Please provide at least one stream URL")]
    [StreamUrlLines(ErrorMessage = "Please enter only valid stream URLs")]
    public string Sources
    {
        get => this.sources;
        set
        {
            SetProperty(ref this.sources, value, true);
            this.FormUpdated();
        }
    }

    private string sources = string.Empty;

    /// <summary>
    /// Shows only the first error for the property, or an empty string when there is none; bindings
    /// pick up a change only when FormUpdated raises PropertyChanged for it.
    /// </summary>
    public string TitleError => this.GetErrors(nameof(this.Title)).FirstOrDefault()?.ErrorMessage ?? string.Empty;

    public string WebsiteUrlError => this.GetErrors(nameof(this.WebsiteUrl)).FirstOrDefault()?.ErrorMessage ?? string.Empty;

    public string TagsError => this.GetErrors(nameof(this.Tags)).FirstOrDefault()?.ErrorMessage ?? string.Empty;

    public string SourcesError => this.GetErrors(nameof(this.Sources)).FirstOrDefault()?.ErrorMessage ?? string.Empty;

    public EditStationViewModel()
    {
        this.tabModel = new DesignerTabModel();
        this.userStationModel = new DesignerUserStationModel();

        // Black here and Transparent at runtime, so the form has a visible background only in the
        // designer.
        this.Background = Brushes.Black;

        this.Tab = new Tab(TabType.EditStation);

        // Commands, first: setting Title refreshes SaveCommand.

        this.CancelCommand = new AsyncRelayCommand(() => this.tabModel.CloseTab(this.Tab));
        this.DeleteCommand = new AsyncRelayCommand(() => this.userStationModel.DeleteStation(this.Station, true));
        this.SaveCommand = new AsyncRelayCommand(this.Save, () => !this.HasErrors);

        // Mock data

        this.Title = "Amsterdam Trance Radio (1.FM)";
        this.WebsiteUrl = "https://www.1.fm/Station/atr/";
        this.Tags = "User, Testing";
        this.Sources = "https://www.example.com/stream.m3u";
        // Built after Title is set, so the sample station carries the sample title.
        this.Station = new MockStation(this.Title);
    }

    public EditStationViewModel(ITabModel tabModel, IUserStationModel userStationModel, EditStationTab tab)
    {
        this.tabModel = tabModel;
        this.userStationModel = userStationModel;

        this.Background = Brushes.Transparent;

        this.Tab = tab;
        this.Station = tab.Station;
        // Backing fields are written directly, so no validation or FormUpdated runs while
        // SaveCommand is still null; as a result HasErrors starts false and Save starts enabled.
        this.title = tab.Station.Title;
        // A station without a website URL yields an empty string, which fails the Required check
        // once it is validated.
        this.websiteUrl = tab.Station.WebsiteUrl?.OriginalString ?? string.Empty;
        // Tags are joined with a comma and a space, so User and Rock become "User, Rock"; sources
        // are joined one per line.
        this.tags = tab.Station.Tags is not null ? string.Join(", ", tab.Station.Tags) : string.Empty;
        this.sources = tab.Station.Sources is not null ? string.Join("\n", tab.Station.Sources) : string.Empty;

        this.CancelCommand = new AsyncRelayCommand(() => tabModel.CloseTab(this.Tab));
        this.DeleteCommand = new AsyncRelayCommand(() => userStationModel.DeleteStation(this.Station, true));
        // Save is enabled only while no property has validation errors; FormUpdated makes the
        // command re-check this after each edit.
        this.SaveCommand = new AsyncRelayCommand(this.Save, () => !this.HasErrors);
    }

    private void FormUpdated()
    {
        this.OnPropertyChanged(nameof(this.TitleError));
        this.OnPropertyChanged(nameof(this.WebsiteUrlError));
        this.OnPropertyChanged(nameof(this.TagsError));
        this.OnPropertyChanged(nameof(this.SourcesError));

        // Without this call, the Save button would keep the enabled state it had before the edit.
        this.SaveCommand.NotifyCanExecuteChanged();
    }

    private Task Save()
    {
        // Checks every annotated property, including values loaded in the constructor that were
        // never validated.
        this.ValidateAllProperties();

        if (this.HasErrors)
        {
            // Raises the error texts so messages appear even for fields the user never touched,
            // and disables Save.
            this.FormUpdated();
            return Task.CompletedTask;
        }

        // A second check using the save command's own rules; if it returns any result, nothing is
        // saved, the tab stays open and no message is raised here.
        var result = SaveUserStation.Validate(this.Title, this.WebsiteUrl, this.Sources).ToList();
        if (result.Count == 0)
        {
            this.userStationModel.SaveStation(
                this.Station.Id,
                this.Title,
                new Uri(this.WebsiteUrl),
                this.Tags,
                this.Sources);

            // The tab closes only after the station is saved, and the returned task is what the
            // command awaits.
            return this.tabModel.CloseTab(this.Tab);
        }

        return Task.CompletedTask;
    }
}
