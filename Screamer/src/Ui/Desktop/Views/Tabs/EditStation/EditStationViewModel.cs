/*
 * Backs the edit-station tab form: it loads an existing station's title, website, tags and stream
 * sources into validated text fields and shows the first validation message for each field. It
 * then either saves the changes under the station's Id or deletes the station. Validated setters
 * check the new value and call FormUpdated, which refreshes the error texts and re-queries
 * SaveCommand, enabled only while HasErrors is false. Save revalidates everything, runs
 * SaveUserStation.Validate as a second check, and only then saves and closes the tab; Cancel only
 * closes it.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Screamer.Core.Models;
using Screamer.Core.Ui.ApplicationModels.Tabs;
using Screamer.Core.Ui.ApplicationModels.UserStations;
using Screamer.Core.Ui.ApplicationModels.UserStations.Commands;
using Screamer.Core.Validation;
using Screamer.Ui.Desktop.Assets.Fonts;
using Screamer.Ui.Desktop.Views.DesignTime;

namespace Screamer.Ui.Desktop.Views.Tabs.EditStation
{
    public class EditStationViewModel : ObservableValidator, ITabViewModel
    {
        private readonly ITabModel tabModel;
        private readonly IUserStationModel userStationModel;

        private string title = string.Empty;
        private string websiteUrl = string.Empty;
        private string tags = "User";
        private string sources = string.Empty;

        public AsyncRelayCommand CancelCommand { get; }
        public AsyncRelayCommand DeleteCommand { get; }
        public AsyncRelayCommand SaveCommand { get; }
        public Tab Tab { get; }
        /// <summary>
        /// This is the station being edited; Save uses its Id and Delete passes the whole object,
        /// so it must be set before either command runs.
        /// </summary>
        public Station Station { get; }

        public Brush Background { get; set; }

        [Required(AllowEmptyStrings = false, ErrorMessage = "Please enter a title")]
        [MaxLength(200, ErrorMessage = "Please enter a shorter title")]
        public string Title
        {
            get => title;
            set
            {
                // Passing true validates the value against the attributes above before FormUpdated
                // publishes the result.
                SetProperty(ref title, value, true);
                FormUpdated();
            }
        }

        [Required(AllowEmptyStrings = false, ErrorMessage = "Please enter a website URL")]
        [WebsiteUrl(ErrorMessage = "Please enter a valid website URL")]
        public string WebsiteUrl
        {
            get => websiteUrl;
            set
            {
                SetProperty(ref websiteUrl, value, true);
                FormUpdated();
            }
        }

        public string Tags
        {
            get => tags;
            // Tags has no attributes and no FormUpdated call, so a tag edit alone changes no error
            // text and does not re-query SaveCommand.
            set => SetProperty(ref tags, value, true);
        }

        [Required(AllowEmptyStrings = false, ErrorMessage = "Please provide at least one stream URL")]
        [StreamUrlLines(ErrorMessage = "Please enter only valid stream URLs")]
        public string Sources
        {
            get => sources;
            set
            {
                SetProperty(ref sources, value, true);
                FormUpdated();
            }
        }

        /// <summary>
        /// Each is the first stored error message for its field, or an empty string, recomputed on
        /// read; FormUpdated must raise their notifications for bindings to update.
        /// </summary>
        public string TitleError => GetErrors(nameof(Title)).FirstOrDefault()?.ErrorMessage ?? string.Empty;
        public string WebsiteUrlError => GetErrors(nameof(WebsiteUrl)).FirstOrDefault()?.ErrorMessage ?? string.Empty;
        public string TagsError => GetErrors(nameof(Tags)).FirstOrDefault()?.ErrorMessage ?? string.Empty;
        public string SourcesError => GetErrors(nameof(Sources)).FirstOrDefault()?.ErrorMessage ?? string.Empty;
        public string DisplayName { get; } = "Edit station";
        public string Icon { get; } = IcoMoon.Quill;

        public EditStationViewModel()
        {
            tabModel = new DesignerTabModel();
            userStationModel = new DesignerUserStationModel();

            Background = Brushes.Black;
            Tab = new Tab(TabType.EditStation);

            // The commands come first: setting Title refreshes SaveCommand.
            CancelCommand = new(() => tabModel.CloseTab(Tab));
            // The lambda reads Station only when it runs, so assigning Station later in this
            // constructor still gives Delete a station.
            DeleteCommand = new(() => userStationModel.DeleteStation(Station, true));
            SaveCommand = new(Save, () => !HasErrors);

            Title = "Amsterdam Trance Radio (1.FM)";
            WebsiteUrl = "https://www.1.fm/Station/atr/";
            Tags = "User, Testing";
            Sources = "https://www.example.com/stream.m3u";
            // MockStation gives the design-time Delete and Save a Station to work with, built from
            // the sample title just set.
            Station = new MockStation(Title);
        }

        public EditStationViewModel(ITabModel tabModel, IUserStationModel userStationModel, EditStationTab tab)
        {
            this.tabModel = tabModel;
            this.userStationModel = userStationModel;

            Background = Brushes.Transparent;
            Tab = tab;
            Station = tab.Station;

            // Values go into the fields directly, so no validation or FormUpdated runs and the
            // commands can be created afterwards, with HasErrors starting false. Title is read as
            // is, while a null website becomes an empty string.
            title = tab.Station.Title;
            websiteUrl = tab.Station.WebsiteUrl?.OriginalString ?? string.Empty;
            tags = tab.Station.Tags is not null ? string.Join(", ", tab.Station.Tags) : string.Empty;
            // Null tag or source lists become empty strings. Sources become one URL per line to
            // match the line-based check, so sources a and b give "a\nb", and tags become "x, y".
            sources = tab.Station.Sources is not null ? string.Join("\n", tab.Station.Sources) : string.Empty;

            CancelCommand = new(() => tabModel.CloseTab(Tab));
            DeleteCommand = new(() => userStationModel.DeleteStation(Station, true));
            SaveCommand = new(Save, () => !HasErrors);
        }

        private void FormUpdated()
        {
            OnPropertyChanged(nameof(TitleError));
            OnPropertyChanged(nameof(WebsiteUrlError));
            OnPropertyChanged(nameof(TagsError));
            OnPropertyChanged(nameof(SourcesError));

            SaveCommand.NotifyCanExecuteChanged();
        }

        private Task Save()
        {
            // Loaded values were never validated, so this is the first check of fields the user
            // left untouched, such as empty sources.
            ValidateAllProperties();

            if (HasErrors)
            {
                // Shows every failing field's message and disables Save until a validated field
                // changes.
                FormUpdated();
                return Task.CompletedTask;
            }

            // This is an extra check beyond the attributes; any result leaves the station unsaved
            // and the tab open, with no message raised here.
            var validationResults = SaveUserStation.Validate(Title, WebsiteUrl, Sources);

            if (!validationResults.ToList().Any())
            {
                // The station's Id is passed along with the new values; a website without a
                // scheme gets http:// as the check allowed.
                userStationModel.SaveStation(Station.Id, Title, SaveUserStation.FormatUrl(WebsiteUrl, true), Tags, Sources);
                // Returning the close task keeps the async command busy until the tab has closed.
                return tabModel.CloseTab(Tab);
            }

            return Task.CompletedTask;
        }
    }
}
