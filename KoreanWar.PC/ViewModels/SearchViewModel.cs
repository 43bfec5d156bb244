using System;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using System.Xml.Linq;
using KoreanWar.PC.Implements;
using EpubReader;

namespace KoreanWar.PC.ViewModels
{
    /// <summary>
    /// View model for the content search page: finds a text in the cached encyclopedia articles
    /// (App.EncyclopediaFolder/Encyclopedia.xml) and opens an article at one of its hits.
    /// </summary>
    public class SearchViewModel
    {

        #region Constructor

        public SearchViewModel()
        {
            SearchResults = new ObservableCollection<SearchResult>();
            SearchCommand = new DelegateCommand(Search);
            ViewArticleCommand = new DelegateCommand(ViewArticle);
        }

        #endregion

        #region Commands

        public ICommand SearchCommand { get; private set; }
        public ICommand ViewArticleCommand { get; private set; }

        #endregion

        public ObservableCollection<SearchResult> SearchResults { get; private set; }

        #region Command Functions

        //Lists every hit of the text passed in, article by article in name order
        private void Search(object param)
        {
            string text = param as string;
            SearchResults.Clear();
            if (string.IsNullOrWhiteSpace(text))
                return;

            // Read back by this page on load and by EncyclopediaViewModel.OpenArticle, which marks
            // the hit with it.
            IsolatedStorageSettings.ApplicationSettings["SearchText"] = text;
            IsolatedStorageSettings.ApplicationSettings.Save();

            var FileName = App.EncyclopediaFolder + @"/" + "Encyclopedia.xml";

            using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (iso.FileExists(FileName))
                {
                    using (var isoStream = iso.OpenFile(FileName, FileMode.Open))
                    using (XmlReader xmlReader = XmlReader.Create(isoStream))
                    {
                        XDocument document = XDocument.Load(xmlReader);

                        foreach (XElement article in document.Element("Encyclopedia").Elements("Article").OrderBy(articles => articles.Element("Name").Value))
                        {
                            // Path holds the article HTML. Its hits are numbered from 0 the way the
                            // page script's FindTextByPosition numbers them.
                            int count = Epub.CountHits(article.Element("Path").Value, text);
                            for (int position = 0; position < count; position++)
                            {
                                SearchResults.Add(new SearchResult
                                {
                                    ServerEncyclopediaID = int.Parse(article.Element("ServerEncyclopediaID").Value),
                                    Name = article.Element("Name").Value,
                                    Position = position
                                });
                            }
                        }
                    }
                }
            }

            if (SearchResults.Count == 0)
            {
                MessageBox.Show("No results found!");
            }
        }

        //Opens the article of the hit passed in, scrolled to that hit
        private void ViewArticle(object param)
        {
            SearchResult result = (SearchResult)param;

            // Makes GoBack from the article page return here.
            App.PreviousPage = "/Views/SearchContent.xaml";

            App.Navigate("/Views/ReadArticle.xaml?id=" + result.ServerEncyclopediaID + "&pos=" + result.Position);
        }

        #endregion
    }

    /// <summary>
    /// One hit of the content search: the article, and the hit's 0-based number within it.
    /// </summary>
    public class SearchResult
    {
        public int ServerEncyclopediaID { get; set; }
        public string Name { get; set; }
        public int Position { get; set; }
    }
}
