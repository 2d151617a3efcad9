/*
 * Consent page for sending usage statistics. On load it makes its three rich text boxes read-only
 * with live links and fills them with localized text in which the distribution name is
 * substituted. Accepting or declining stores the flag "1" or "0" through FilesDirectoryHelper,
 * then moves to the preparing page. The two buttons differ only in the stored value.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

using SharedSources;

using EvreRix.Helpers.FileSystem;

namespace EvreRix.Pages
{
    /// <summary>
    /// Страница согласия на отправку статистики использования
    /// </summary>
    public partial class UsageStatistics
    {
        public UsageStatistics()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // IsDocumentEnabled lets a Hyperlink inside a RichTextBox react to clicks, and
            // IsReadOnly blocks editing of the text.
            rtbUsageStatsHeader.IsDocumentEnabled = true;
            rtbUsageStatsHeader.IsReadOnly = true;
            rtbUsageStatsMain.IsDocumentEnabled = true;
            rtbUsageStatsMain.IsReadOnly = true;
            rtbUsageStatsPrivacy.IsDocumentEnabled = true;
            rtbUsageStatsPrivacy.IsReadOnly = true;
            FillRtbUsageStatsHeader();
            FillRtbUsageStatsMain();
            FillRtbUsageStatsPrivacy();
        }

        private void BtnAcceptSendUsageStats_Click(object sender, RoutedEventArgs e)
        {
            FilesDirectoryHelper.SaveUsageStatsFlag("1");
            App.MainAppWindow.NavigateToPage(MainWindow.PreparingPage);
        }

        private void BtnDeclineSendUsageStats_Click(object sender, RoutedEventArgs e)
        {
            FilesDirectoryHelper.SaveUsageStatsFlag("0");
            App.MainAppWindow.NavigateToPage(MainWindow.PreparingPage);
        }

        /// <summary>
        /// Заголовок с выделенным названием дистрибутива
        /// </summary>
        private void FillRtbUsageStatsHeader()
        {
            string headerStart = Localizer.Properties.Strings.TbUsageStatisticsHeaderStart;
            // Split() with no arguments splits on whitespace, so each word becomes its own run.
            string[] headerEndWords = Localizer.Properties.Strings.TbUsageStatisticsHeaderEnd.Split();
            // distName is the converter's result for the bare placeholder. Below, it replaces the
            // %s word.
            string distName = DistNameConverter.ConvertReservedName("%s");

            var paragraph = new Paragraph { Margin = new Thickness(0) };
            paragraph.Inlines.Add(new Run(headerStart.ToUpperInvariant()));
            paragraph.Inlines.Add("\n");
            foreach (string word in headerEndWords)
            {
                // The word must match exactly after lowercasing, so "%s" attached to punctuation
                // such as "%s." stays plain text. For example, "install %s" gives the runs
                // "INSTALL " and then the distribution name in upper case, colored #008989.
                if (word.ToLower().Equals("%s"))
                {
                    paragraph.Inlines.Add(new Run(distName.ToUpperInvariant())
                    {
                        Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#008989"))
                    });
                }
                else
                {
                    // Every plain word gets a trailing space. The colored name run gets none.
                    paragraph.Inlines.Add(new Run(word.ToUpperInvariant() + " "));
                }
            }
            rtbUsageStatsHeader.Document.Blocks.Add(paragraph);
        }

        /// <summary>
        /// Основной текст
        /// </summary>
        private void FillRtbUsageStatsMain()
        {
            // The localized text passes through ConvertReservedName before display, as the
            // header's name does.
            string mainText = DistNameConverter.ConvertReservedName(Localizer.Properties.Strings.TbUsageStatisticsMain);

            var paragraph = new Paragraph { Margin = new Thickness(0) };
            paragraph.Inlines.Add(new Run(mainText));
            rtbUsageStatsMain.Document.Blocks.Add(paragraph);
        }

        /// <summary>
        /// Текст о конфиденциальности со ссылкой на политику
        /// </summary>
        private void FillRtbUsageStatsPrivacy()
        {
            string privacyText = DistNameConverter.ConvertReservedName(Localizer.Properties.Strings.TbUsageStatisticsPrivacy);
            string linkText = DistNameConverter.ConvertReservedName(Localizer.Properties.Strings.LinkUsageStatistics);
            string privacyURL = PublicConstants.PrivacyPolicyUrl;
            // The constant is passed in and the result replaces it, so a PrivacyURL entry in the
            // manifest's header section can override the built-in URL.
            privacyURL = InstallerManifestHelper.LoadParamFromManifest(InstallerManifestHelper.HeaderSection, "PrivacyURL", privacyURL);

            var paragraph = new Paragraph { Margin = new Thickness(0) };
            var link = new Hyperlink { IsEnabled = true };
            link.Inlines.Add(linkText);
            link.Click += (sender, args) =>
            {
                // The handler captures privacyURL as resolved at load and starts it as a process.
                Process.Start(new ProcessStartInfo(privacyURL));
            };

            paragraph.Inlines.Add(new Run(privacyText));
            paragraph.Inlines.Add(" ");
            paragraph.Inlines.Add(link);
            rtbUsageStatsPrivacy.Document.Blocks.Add(paragraph);
        }
    }
}
