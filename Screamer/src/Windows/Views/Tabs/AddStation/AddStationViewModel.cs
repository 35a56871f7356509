/*
 * Backs the Add station tab, a form for title, website URL, tags and stream sources that data
 * annotation attributes check. Each validated setter re-validates its field and calls FormUpdated,
 * which re-raises every error text property and re-evaluates whether Save can run. The main
 * constructor pre-fills the form from the tab's context when its station is ephemeral and not
 * empty. Save runs full validation and then a second check by SaveUserStation.Validate, and only
 * after both pass does it store the station through IUserStationModel and close the tab.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using Microsoft.Toolkit.Mvvm.ComponentModel;
using Microsoft.Toolkit.Mvvm.Input;
using Screamer.Core.ApplicationModels;
using Screamer.Core.Models;
using Screamer.Core.Services.Stations.Providers.UserStations.Commands;
using Screamer.Core.Validation;
using Screamer.Windows.Configuration;
using Screamer.Windows.Core.ApplicationModels;
using Screamer.Windows.Resources.Fonts;

namespace Screamer.Windows.Views.Tabs.AddStation
{
    public class AddStationViewModel : ObservableValidator, ITabViewModel
    {
        private readonly ITabModel tabModel;
        private readonly IUserStationModel userStationModel;

        private string title = string.Empty;
        private string websiteUrl = string.Empty;
        /// <summary>
        /// New stations start tagged User unless the tab context supplies tags.
        /// </summary>
        private string tags = "User";
        private string sources = string.Empty;

        public IAsyncRelayCommand CancelCommand { get; }
        public IAsyncRelayCommand SaveCommand { get; }
        public Tab Tab { get; }
        public StreamContext? Context { get; }
        public Station? Station { get; }
        public Brush Background { get; set; }

        public string DisplayName { get; } = "Add station";
        public string Icon { get; } = IcoMoon.Plus;

        [Required(AllowEmptyStrings = false, ErrorMessage = "Please enter a title")]
        [MaxLength(200, ErrorMessage = "Please enter a shorter title")]
        public string Title
        {
            get => title;
            set
            {
                // The third argument makes SetProperty validate Title against its attributes,
                // which updates HasErrors.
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
            // Tags has no validation attributes and no FormUpdated call, so TagsError stays empty
            // and editing Tags alone does not refresh the save command.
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
        /// Each error text shows the first validation message for its field, or empty text when the
        /// field has none.
        /// </summary>
        public string TitleError => GetErrors(nameof(Title)).FirstOrDefault()?.ErrorMessage ?? string.Empty;
        public string WebsiteUrlError => GetErrors(nameof(WebsiteUrl)).FirstOrDefault()?.ErrorMessage ?? string.Empty;
        public string TagsError => GetErrors(nameof(Tags)).FirstOrDefault()?.ErrorMessage ?? string.Empty;
        public string SourcesError => GetErrors(nameof(Sources)).FirstOrDefault()?.ErrorMessage ?? string.Empty;

        public AddStationViewModel()
        {
            tabModel = new DesignerTabModel();
            userStationModel = new DesignerUserStationModel();
            Background = Brushes.Black;
            Tab = new Tab(TabType.AddStation);
            // The commands come first: setting Title refreshes SaveCommand.
            CancelCommand = new AsyncRelayCommand(() => tabModel.CloseTab(Tab));
            SaveCommand = new AsyncRelayCommand(Save, () => !HasErrors);
            Title = "Amsterdam Trance Radio (1.FM)";
            WebsiteUrl = "https://www.1.fm/Station/atr/";
        }

        public AddStationViewModel(ITabModel tabModel, IUserStationModel userStationModel, AddStationTab tab)
        {
            this.tabModel = tabModel;
            this.userStationModel = userStationModel;
            Background = Brushes.Transparent;
            Tab = tab;
            CancelCommand = new AsyncRelayCommand(() => tabModel.CloseTab(Tab));
            // Save is enabled while HasErrors is false. Untouched fields are not validated yet, so
            // a fresh empty form can run Save, which then validates everything.
            SaveCommand = new AsyncRelayCommand(Save, () => !HasErrors);
            // Fields are filled from the stream context only for an ephemeral, non-empty station.
            // The backing fields are set directly, so no validation or FormUpdated runs during
            // construction. Sources become one URL per line and tags a comma-separated list.
            if (tab.Context.Station.IsEphemeral && !tab.Context.Station.IsEmpty)
            {
                Context = tab.Context;
                Station = tab.Context.Station;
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
            // Lets bound buttons re-query the !HasErrors condition.
            SaveCommand.NotifyCanExecuteChanged();
        }

        private Task Save()
        {
            // Also validates fields the user never edited, so empty required fields now report
            // their errors.
            ValidateAllProperties();
            if (HasErrors)
            {
                // Shows the new errors and disables Save, then returns without saving.
                FormUpdated();
                return Task.CompletedTask;
            }
            // When this second check returns any error, nothing is saved and the tab stays open;
            // these errors are not copied into the form's error texts.
            var validateErrors = SaveUserStation.Validate(Title, WebsiteUrl, Sources).ToList();
            if (validateErrors.Count == 0)
            {
                userStationModel.SaveStation(Title, new Uri(WebsiteUrl), Tags, Sources);
                // Returning CloseTab's task makes the command complete only when that task does.
                return tabModel.CloseTab(Tab);
            }
            return Task.CompletedTask;
        }
    }
}
