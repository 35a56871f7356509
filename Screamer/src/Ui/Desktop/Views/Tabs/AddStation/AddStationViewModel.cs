/*
 * Backs the add-station tab form: it holds a title, website, tags and stream sources as validated
 * text and shows the first validation message for each field. When the form is valid, it saves a
 * user station and closes the tab. Each validated setter checks its value and then calls
 * FormUpdated, which refreshes the error texts and re-queries SaveCommand, enabled while HasErrors
 * is false. Save validates every property again, runs SaveUserStation.Validate as a second check,
 * and only then saves through IUserStationModel and closes the tab through ITabModel.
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

namespace Screamer.Ui.Desktop.Views.Tabs.AddStation
{
    public class AddStationViewModel : ObservableValidator, ITabViewModel
    {
        private readonly ITabModel tabModel;
        private readonly IUserStationModel userStationModel;

        private string title = string.Empty;
        private string websiteUrl = string.Empty;
        /// <summary>
        /// Tags starts as "User" for a blank form; the runtime constructor replaces it only when it
        /// prefills from a station.
        /// </summary>
        private string tags = "User";
        private string sources = string.Empty;

        public AsyncRelayCommand CancelCommand { get; }
        public AsyncRelayCommand SaveCommand { get; }
        public Tab Tab { get; }

        public StreamContext Context { get; }
        public Station Station { get; }

        public Brush Background { get; set; }

        [Required(AllowEmptyStrings = false, ErrorMessage = "Please enter a title")]
        [MaxLength(200, ErrorMessage = "Please enter a shorter title")]
        public string Title
        {
            get => title;
            set
            {
                // Passing true validates the new value against the attributes above, so HasErrors
                // and GetErrors already reflect it when FormUpdated refreshes the bindings.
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
            // Tags has no validation attributes and this setter skips FormUpdated, so editing only
            // the tags changes no error text and does not re-query SaveCommand.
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
        /// Each error text is the first stored message for its field, or an empty string,
        /// recomputed on every read; bindings only see a change when FormUpdated raises these
        /// notifications.
        /// </summary>
        public string TitleError => GetErrors(nameof(Title)).FirstOrDefault()?.ErrorMessage ?? string.Empty;
        public string WebsiteUrlError => GetErrors(nameof(WebsiteUrl)).FirstOrDefault()?.ErrorMessage ?? string.Empty;
        public string TagsError => GetErrors(nameof(Tags)).FirstOrDefault()?.ErrorMessage ?? string.Empty;
        public string SourcesError => GetErrors(nameof(Sources)).FirstOrDefault()?.ErrorMessage ?? string.Empty;
        public string DisplayName { get; } = "Add station";
        public string Icon { get; } = IcoMoon.Plus;

        public AddStationViewModel()
        {
            tabModel = new DesignerTabModel();
            userStationModel = new DesignerUserStationModel();

            Background = Brushes.Black;
            Tab = new Tab(TabType.AddStation);

            // The commands come first: setting Title refreshes SaveCommand.
            CancelCommand = new(() => tabModel.CloseTab(Tab));
            SaveCommand = new(Save, () => !HasErrors);

            Title = "Amsterdam Trance Radio (1.FM)";
            WebsiteUrl = "https://www.1.fm/Station/atr/";
        }

        public AddStationViewModel(ITabModel tabModel, IUserStationModel userStationModel, AddStationTab tab)
        {
            this.tabModel = tabModel;
            this.userStationModel = userStationModel;

            Background = Brushes.Transparent;
            Tab = tab;
            CancelCommand = new(() => tabModel.CloseTab(Tab));
            SaveCommand = new(Save, () => !HasErrors);

            // Prefills only for an ephemeral, non-empty station; otherwise Context and Station
            // stay null and the form starts blank.
            if (tab.Context.Station.IsEphemeral && !tab.Context.Station.IsEmpty)
            {
                Context = tab.Context;
                Station = tab.Context.Station;

                // Fields are set directly, not through the properties, so no validation runs here
                // and HasErrors starts false, leaving Save enabled. Sources become one URL per
                // line, so sources a and b give "a\nb", and tags join as "x, y".
                title = tab.Context.Session.Title;
                websiteUrl = tab.Context.Session.WebsiteUrl.OriginalString;
                tags = string.Join(", ", tab.Context.Station.Tags);
                sources = string.Join("\n", tab.Context.Station.Sources);
            }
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
            // Untouched fields, including prefilled ones, have never been validated, so this is
            // the first check of an empty title or empty sources.
            ValidateAllProperties();

            if (HasErrors)
            {
                // Shows every failing field's message and disables Save through its CanExecute.
                FormUpdated();
                return Task.CompletedTask;
            }

            // This is a second check beyond the attributes; any result means nothing is saved and
            // the tab stays open, with no message raised here.
            var validationResults = SaveUserStation.Validate(Title, WebsiteUrl, Sources);

            if (!validationResults.ToList().Any())
            {
                userStationModel.SaveStation(Title, SaveUserStation.FormatUrl(WebsiteUrl, true), Tags, Sources);
                // Returning the close task keeps the async command running until the tab has
                // closed.
                return tabModel.CloseTab(Tab);
            }

            return Task.CompletedTask;
        }
    }
}
