using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Data;
using KoreanWar.PC.ViewModels;
using KoreanWar.PC.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using EpubReader.Enums;

namespace KoreanWar.PC.Views
{
  public partial class ReadArticle : Page
  {
    /// <summary>
    /// SelectedCommand
    /// </summary>
    private int SelectedCommand = 0;

    /// <summary>
    /// Initializes a new instance of the <see cref="ReadArticle" /> class.
    /// </summary>
    public ReadArticle()
    {
      this.InitializeComponent();
      this.Loaded += new RoutedEventHandler(ReadArticle_Loaded);
      // True means the next ChangeWebBrowserVisibility call hides the browser. The page starts
      // with the browser shown.
      this._toggle = true;
    }

    /// <summary>
    /// Handles the Loaded event of the ReadArticle control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
    private void ReadArticle_Loaded(object sender, RoutedEventArgs e)
    {
      // Only out of browser does the app own the window title. ZeroOrOne lets every settings
      // section be collapsed at once.
      if (Application.Current.IsRunningOutOfBrowser)
      {
        Application.Current.MainWindow.Title = "Korean War Collection - Read Article";
        ViewerSetting.SelectionMode = AccordionSelectionMode.ZeroOrOne;
      }
      
    }

    /// <summary>
    /// Handles the Navigated event of the ReadArticle control.
    /// </summary>
    /// <param name="e">The <see cref="System.Windows.Navigation.NavigationEventArgs" /> instance containing the event data.</param>
    protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
    {
      // Without "id" nothing loads. "pos" and "text" are assigned before SelectedArticleId and the
      // load, so both are in place when loading starts.
      if (NavigationContext.QueryString.ContainsKey("id"))
      {
        string id = NavigationContext.QueryString["id"];

        if (LayoutRoot.DataContext != null)
        {
          if (LayoutRoot.DataContext is EncyclopediaViewModel)
          {
            EncyclopediaViewModel viewModel = LayoutRoot.DataContext as EncyclopediaViewModel;

            if (NavigationContext.QueryString.ContainsKey("pos"))
              viewModel.Position = NavigationContext.QueryString["pos"];

            if (NavigationContext.QueryString.ContainsKey("text"))
              viewModel.TextToSearch = NavigationContext.QueryString["text"];

            // A mark picked on the previous article page, moved to by browseArticle_Navigated.
            viewModel.SelectedBookmarkVal = App.SelectedBookmarkVal;
            App.SelectedBookmarkVal = string.Empty;

            viewModel.SelectedArticleId = id;

            viewModel.LoadEncyclopediaFromIsolatedStorage();
          }
        }
      }
    }

    /// <summary>
    /// Handles the Checked event of the btnSize1 control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
    private void btnSize1_Checked(object sender, RoutedEventArgs e)
    {
      // Checked can fire while InitializeComponent is still building the page, before sampleText
      // exists, hence the null check. Sizes run 16, 24, 30, 40 and 50 from btnSize1 to btnSize5.
      // Each toggle also sets the view model's choice, which ApplyViewerSettingsCommand stores.
      TextBlock text = (TextBlock)this.FindName("sampleText");
      if (text != null) text.FontSize = 16;
      if (LayoutRoot.DataContext is EncyclopediaViewModel) ((EncyclopediaViewModel)LayoutRoot.DataContext).FontSize = FontSizes.Small;
    }

    /// <summary>
    /// Handles the Checked event of the btnSize2 control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
    private void btnSize2_Checked(object sender, RoutedEventArgs e)
    {
      TextBlock text = (TextBlock)this.FindName("sampleText");
      if (text != null) text.FontSize = 24;
      if (LayoutRoot.DataContext is EncyclopediaViewModel) ((EncyclopediaViewModel)LayoutRoot.DataContext).FontSize = FontSizes.Medium;
    }

    /// <summary>
    /// Handles the Checked event of the btnSize3 control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
    private void btnSize3_Checked(object sender, RoutedEventArgs e)
    {
      TextBlock text = (TextBlock)this.FindName("sampleText");
      if (text != null) text.FontSize = 30;
      if (LayoutRoot.DataContext is EncyclopediaViewModel) ((EncyclopediaViewModel)LayoutRoot.DataContext).FontSize = FontSizes.Large;
    }

    /// <summary>
    /// Handles the Checked event of the btnSize4 control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
    private void btnSize4_Checked(object sender, RoutedEventArgs e)
    {
      TextBlock text = (TextBlock)this.FindName("sampleText");
      if (text != null) text.FontSize = 40;
      if (LayoutRoot.DataContext is EncyclopediaViewModel) ((EncyclopediaViewModel)LayoutRoot.DataContext).FontSize = FontSizes.XLarge;
    }

    /// <summary>
    /// Handles the Checked event of the btnSize5 control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
    private void btnSize5_Checked(object sender, RoutedEventArgs e)
    {
      TextBlock text = (TextBlock)this.FindName("sampleText");
      if (text != null) text.FontSize = 50;
      if (LayoutRoot.DataContext is EncyclopediaViewModel) ((EncyclopediaViewModel)LayoutRoot.DataContext).FontSize = FontSizes.XXLarge;
    }

    /// <summary>
    /// Handles the Checked event of the btnMargin1 control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
    private void btnMargin1_Checked(object sender, RoutedEventArgs e)
    {
      // Padding shrinks as the button number grows: btnMargin1 is 20, then 15, 10 and 5, down to 0
      // for btnMargin5.
      Thickness thickness = new Thickness(20);
      TextBlock text = (TextBlock)this.FindName("sampleText");
      if (text != null) text.Padding = thickness;
      if (LayoutRoot.DataContext is EncyclopediaViewModel) ((EncyclopediaViewModel)LayoutRoot.DataContext).Margin = Margins.M20;
    }

    /// <summary>
    /// Handles the Checked event of the btnMargin2 control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
    private void btnMargin2_Checked(object sender, RoutedEventArgs e)
    {
      Thickness thickness = new Thickness(15);
      TextBlock text = (TextBlock)this.FindName("sampleText");
      if (text != null) text.Padding = thickness;
      if (LayoutRoot.DataContext is EncyclopediaViewModel) ((EncyclopediaViewModel)LayoutRoot.DataContext).Margin = Margins.M15;
    }

    /// <summary>
    /// Handles the Checked event of the btnMargin3 control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
    private void btnMargin3_Checked(object sender, RoutedEventArgs e)
    {
      Thickness thickness = new Thickness(10);
      TextBlock text = (TextBlock)this.FindName("sampleText");
      if (text != null) text.Padding = thickness;
      if (LayoutRoot.DataContext is EncyclopediaViewModel) ((EncyclopediaViewModel)LayoutRoot.DataContext).Margin = Margins.M10;
    }

    /// <summary>
    /// Handles the Checked event of the btnMargin4 control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
    private void btnMargin4_Checked(object sender, RoutedEventArgs e)
    {
      Thickness thickness = new Thickness(5);
      TextBlock text = (TextBlock)this.FindName("sampleText");
      if (text != null) text.Padding = thickness;
      if (LayoutRoot.DataContext is EncyclopediaViewModel) ((EncyclopediaViewModel)LayoutRoot.DataContext).Margin = Margins.M5;
    }

    /// <summary>
    /// Handles the Checked event of the btnMargin5 control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
    private void btnMargin5_Checked(object sender, RoutedEventArgs e)
    {
      Thickness thickness = new Thickness(0);
      TextBlock text = (TextBlock)this.FindName("sampleText");
      if (text != null) text.Padding = thickness;
      if (LayoutRoot.DataContext is EncyclopediaViewModel) ((EncyclopediaViewModel)LayoutRoot.DataContext).Margin = Margins.M0;
    }

    /// <summary>
    /// Handles the Checked event of the btnWhite control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
    private void btnWhite_Checked(object sender, RoutedEventArgs e)
    {
      // Each theme sets the background and the text colour together so the text stays readable:
      // black on white, black on sepia, white on black.
      var backgroundGrid = (Grid)this.FindName("BackGrid");
      if (backgroundGrid != null) backgroundGrid.Background = new SolidColorBrush(Colors.White);

      TextBlock text = (TextBlock)this.FindName("sampleText");
      if (text != null) text.Foreground = new SolidColorBrush(Colors.Black);
      if (LayoutRoot.DataContext is EncyclopediaViewModel) ((EncyclopediaViewModel)LayoutRoot.DataContext).ColorMode = ColorMode.DayTime;
    }

    /// <summary>
    /// Handles the Checked event of the btnSepia control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
    private void btnSepia_Checked(object sender, RoutedEventArgs e)
    {
      // Opaque sepia, RGB 215, 213, 190.
      Color color = new Color();
      color.A = 255;
      color.R = 215;
      color.G = 213;
      color.B = 190;
      var backgroundGrid = (Grid)this.FindName("BackGrid");
      if (backgroundGrid != null) backgroundGrid.Background = new SolidColorBrush(color);

      TextBlock text = (TextBlock)this.FindName("sampleText");
      if (text != null) text.Foreground = new SolidColorBrush(Colors.Black);
      if (LayoutRoot.DataContext is EncyclopediaViewModel) ((EncyclopediaViewModel)LayoutRoot.DataContext).ColorMode = ColorMode.Sepia;
    }

    /// <summary>
    /// Handles the Checked event of the btnBlack control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
    private void btnBlack_Checked(object sender, RoutedEventArgs e)
    {
      var backgroundGrid = (Grid)this.FindName("BackGrid");
      if (backgroundGrid != null) backgroundGrid.Background = new SolidColorBrush(Colors.Black);

      TextBlock text = (TextBlock)this.FindName("sampleText");
      if (text != null) text.Foreground = new SolidColorBrush(Colors.White);
      if (LayoutRoot.DataContext is EncyclopediaViewModel) ((EncyclopediaViewModel)LayoutRoot.DataContext).ColorMode = ColorMode.NightTime;
    }

    /// <summary>
    /// Handles the Opened event of the SettingsPopup control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
    private void SettingsPopup_Opened(object sender, EventArgs e)
    {
      // Checks the toggles of the view model's settings (the stored ones, read by
      // OpenViewerSettingsCommand), indexed by the enums' order; their Checked handlers restyle the
      // sample text.
      EncyclopediaViewModel viewModel = LayoutRoot.DataContext as EncyclopediaViewModel;
      if (viewModel == null) return;
      new RadioButton[] { btnSize1, btnSize2, btnSize3, btnSize4, btnSize5 }[(int)viewModel.FontSize].IsChecked = true;
      new RadioButton[] { btnMargin1, btnMargin2, btnMargin3, btnMargin4, btnMargin5 }[(int)viewModel.Margin].IsChecked = true;
      new RadioButton[] { btnWhite, btnSepia, btnBlack }[(int)viewModel.ColorMode].IsChecked = true;
    }

    /// <summary>
    /// ChangeWebBrowserVisibility
    /// </summary>
    private bool _toggle;

    /// <summary>
    /// Changes the web browser visibility.
    /// </summary>
    private void ChangeWebBrowserVisibility()
    {
      // This is a flip, not a set. The first call hides the browser and the next one shows it
      // again. Every hide must be matched by exactly one show (popup close, picture window
      // closing, note save or cancel). Otherwise the page stays hidden with nothing over it, or
      // appears under an open popup.
      if (_toggle)
      {
        WBB1.Redraw();
        if (browseArticle != null) browseArticle.Visibility = Visibility.Collapsed;
      }
      else
      {
        if (browseArticle != null) browseArticle.Visibility = Visibility.Visible;
      }

      _toggle = !_toggle;
    }

    /// <summary>
    /// Centers the popup.
    /// </summary>
    private void CenterPopup()
    {
      // Centers an assumed 700x700 popup. A 1000x900 host gives x = 150 and y = 100. An offset is
      // only set when it is positive, so a smaller host keeps the previous offset.
      double WIDTH = 700.0;
      double HEIGHT = 700.0;
      double x = Application.Current.Host.Content.ActualWidth / 2 - WIDTH / 2;
      double y = Application.Current.Host.Content.ActualHeight / 2 - HEIGHT / 2;

      if (x > 0) { ViewImage.HorizontalOffset = x; }
      if (y > 0) { ViewImage.VerticalOffset = y; }
    }

    /// <summary>
    /// Centers the note popup.
    /// </summary>
    private void CenterNotePopup()
    {
      // Same rule for the 300x200 note popup. A 1000x800 host gives x = 350 and y = 300.
      double WIDTH = 300.0;
      double HEIGHT = 200.0;
      double x = Application.Current.Host.Content.ActualWidth / 2 - WIDTH / 2;
      double y = Application.Current.Host.Content.ActualHeight / 2 - HEIGHT / 2;

      if (x > 0) { addNotePopup.HorizontalOffset = x; }
      if (y > 0) { addNotePopup.VerticalOffset = y; }
    }

    /// <summary>
    /// BrowseArticles the script notify.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="System.Windows.Controls.NotifyEventArgs" /> instance containing the event data.</param>
    private void browseArticle_ScriptNotify(object sender, NotifyEventArgs e)
    {
      if (!string.IsNullOrEmpty(e.Value))
      {
        EncyclopediaViewModel viewModel = null;
        if (LayoutRoot.DataContext != null)
        {
          if (LayoutRoot.DataContext is EncyclopediaViewModel)
          {
            viewModel = LayoutRoot.DataContext as EncyclopediaViewModel;
          }
        }

        if (e.Value == "LOADED")
        {

        }
        else if (!e.Value.Contains("Lindqvist"))
        {
          if (e.Value == "window.onload")
          {
            this.browseArticle_Navigated();
          }
          else if (e.Value.ToLower().StartsWith("file://"))
          {
            using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
            {
              string filepath = e.Value.Remove(0, 7);
              if (isf.FileExists(filepath))
              {
                using (IsolatedStorageFileStream isoStream = isf.OpenFile(filepath, FileMode.Open, FileAccess.Read))
                {
                  var source = new BitmapImage();
                  source.SetSource(isoStream);
                  RequiredRoot.UseLayoutRounding = false;

                  // Title reads viewModel, so this path needs the DataContext to be an
                  // EncyclopediaViewModel.
                  FloatableWindow1 fw = new FloatableWindow1(source)
                  {
                    Title = viewModel.ArticleData.Name,
                    ResizeMode = System.Windows.ResizeMode.CanResize,
                  };

                  // Left and top are derived from a 700x700 box. A 1280x800 host gives x = 640 -
                  // 350 = 290 and y = 400 - 350 = 50. Unlike CenterPopup, negative values are
                  // passed on as they are.
                  double WIDTH = 700.0;
                  double HEIGHT = 700.0;
                  double x = Application.Current.Host.Content.ActualWidth / 2 - WIDTH / 2;
                  double y = Application.Current.Host.Content.ActualHeight / 2 - HEIGHT / 2;

                  Canvas.SetLeft(fw, x);
                  Canvas.SetTop(fw, y);

                  fw.Height = 400;
                  fw.Width = 400;
                  fw.VerticalOffset = 400;
                  fw.HorizontalOffset = 300;
                  fw.ParentLayoutRoot = RequiredRoot;

                  // The browser is hidden while the window is open, and fw_Closing flips it back.
                  // The window must therefore not be shown without this call.
                  ChangeWebBrowserVisibility();

                  fw.Closing += new EventHandler<CancelEventArgs>(fw_Closing);

                  fw.Show();
                }
              }
            }
          }
          else if (e.Value.ToLower().StartsWith("http://"))
          {
            var source = new BitmapImage();
            source.UriSource = new Uri(e.Value, UriKind.Absolute);

            RequiredRoot.UseLayoutRounding = false;

            FloatableWindow1 fw = new FloatableWindow1(source)
            {
              Title = viewModel.ArticleData.Name,
              ResizeMode = System.Windows.ResizeMode.CanResize,
            };

            double WIDTH = 700.0;
            double HEIGHT = 700.0;
            double x = Application.Current.Host.Content.ActualWidth / 2 - WIDTH / 2;
            double y = Application.Current.Host.Content.ActualHeight / 2 - HEIGHT / 2;

            Canvas.SetLeft(fw, x);
            Canvas.SetTop(fw, y);

            fw.Height = 400;
            fw.Width = 400;
            fw.VerticalOffset = 400;
            fw.HorizontalOffset = 300;
            fw.ParentLayoutRoot = RequiredRoot;

            fw.Closing += new EventHandler<CancelEventArgs>(fw_Closing);

            ChangeWebBrowserVisibility();
          
            fw.Show();
          }
        }

        // This check stands apart from the chain above, so it runs for every value, including
        // those containing "Lindqvist". Only the text after "base64," is decoded into the picture.
        if (e.Value.ToLower().StartsWith("data:"))
        {
          var base64String = e.Value.Substring(e.Value.IndexOf("base64,") + 7);
          var bytes = System.Convert.FromBase64String(base64String);
          MemoryStream imagedata= new MemoryStream (bytes);

          var source = new BitmapImage();
          source.SetSource(imagedata);
          RequiredRoot.UseLayoutRounding = false;

          FloatableWindow1 fw = new FloatableWindow1(source)
          {
            Title = viewModel.ArticleData.Name,
            ResizeMode = System.Windows.ResizeMode.CanResize,
          };

          double WIDTH = 700.0;
          double HEIGHT = 700.0;
          double x = Application.Current.Host.Content.ActualWidth / 2 - WIDTH / 2;
          double y = Application.Current.Host.Content.ActualHeight / 2 - HEIGHT / 2;

          Canvas.SetLeft(fw, x);
          Canvas.SetTop(fw, y);

          fw.Height = 400;
          fw.Width = 400;
          fw.VerticalOffset = 400;
          fw.HorizontalOffset = 300;
          fw.ParentLayoutRoot = RequiredRoot;

          fw.Closing += new EventHandler<CancelEventArgs>(fw_Closing);

          ChangeWebBrowserVisibility();
          fw.Show();
        }

        // The text before the first '#' is the selection, and the next part is either "command=N"
        // or a link. "abc#command=2" sets SelectedCommand to 2. Without "command=", the value set
        // by the last button or menu choice is kept. A non-number after "command=" makes int.Parse
        // throw.
        if (e.Value != null && e.Value.Contains("#") && !e.Value.Contains("Lindqvist"))
        {
          string[] parts = e.Value.Split(new char[] { '#' });
          if (parts.Length > 1)
          {
            if (parts[1].StartsWith("command="))
              this.SelectedCommand = int.Parse(parts[1].Replace("command=", string.Empty));
          }

          // Command codes on this page are 0 bookmark, 1 highlight, 2 new note and 3 existing
          // note. Codes 2 and 3 open the note popup. Any other code is saved through the view
          // model with the full value.
          if (SelectedCommand.Equals(2))
          {
            // The page sends "bookmark###selected text", which is the tag. btnNoteSave_Click
            // appends "###" and the note text to this tag and takes the first segment for the page
            // call. For example, tag "abc###text" with note "hi" gives "abc###text###hi", and "abc"
            // is passed to the page.
            this.AddNoteTextbox.Tag = e.Value;
            this.deleteNote.Visibility = System.Windows.Visibility.Collapsed;
            this.CenterNotePopup();
            this.ChangeWebBrowserVisibility();
            this.addNotePopup.IsOpen = true;
          }
          else if (SelectedCommand.Equals(3))
          {

            // The existing note is found by a BookmarkValue equal to the text before '#'. When
            // none matches, the popup stays closed.
            var source = listBox2.ItemsSource as System.Collections.ObjectModel.ObservableCollection<EpubReader.Bookmark>;

            var matches = source.Where(field => field.BookmarkValue.Equals(parts[0]));

            if (matches.Any())
            {
              var bookMark = matches.First();

              this.AddNoteTextbox.Tag = bookMark.BookmarkValue + "###" + bookMark.SelectedText;
              this.AddNoteTextbox.Text = bookMark.NoteText;
              this.deleteNote.Visibility = System.Windows.Visibility.Visible;

              Binding binding = new Binding("BookmarkValue");
              binding.Source = bookMark;
              // Binding CommandParameter to this bookmark keeps the delete button pointed at this
              // note's BookmarkValue.
              this.deleteNote.SetBinding(Button.CommandParameterProperty, binding);

              this.CenterNotePopup();
              this.ChangeWebBrowserVisibility();
              this.addNotePopup.IsOpen = true;
            }
          }
          else
          {
            if (viewModel != null) viewModel.SaveBookMarkData(e.Value, SelectedCommand);
          }
        }
      }
    }

    /// <summary>
    /// Handles the Navigated event of the WebBrowser control.
    /// </summary>
    private void browseArticle_Navigated()
    {
      // Reached from the page's "window.onload" notification, so it runs each time the article
      // page loads.
      if (this.LayoutRoot.DataContext is EncyclopediaViewModel)
      {
        EncyclopediaViewModel context = this.LayoutRoot.DataContext as EncyclopediaViewModel;

        if (context != null)
        {
          if (!string.IsNullOrEmpty(context.SelectedArticleId))
          {
            // The loop only finds whether any highlight belongs to the open article. All of them
            // are then sent in one call, and the break stops a second send. Two highlights "a" and
            // "b" go as "a;;;b".
            if (context.Highlighters.Count > 0)
            {
              foreach (var highlighter in context.Highlighters)
              {
                if (context.SelectedArticleId == highlighter.Chapter)
                {
                  string[] highlights = context.Highlighters.Where(h => h.Chapter.Equals(highlighter.Chapter)).Select(h => h.BookmarkValue).ToArray();
                  if (highlights.Length > 0)
                    this.browseArticle.InvokeScript("ApplyHighlights", new string[] { string.Join(";;;", highlights) });
                  break;
                }
              }              
            }

            if (context.Notes.Count > 0)
            {
              foreach (var note in context.Notes)
              {
                if (context.SelectedArticleId == note.Chapter)
                {
                  // Each note goes as value;;;ID, and notes are joined with "###". Value "x" with
                  // ID 5 and "y" with ID 7 give "x;;;5###y;;;7".
                  string[] notes = context.Notes.Where(h => h.Chapter.Equals(note.Chapter)).Select(h => h.BookmarkValue + ";;;" + h.ID).ToArray();
                  if (notes.Length > 0)
                  {
                    this.browseArticle.InvokeScript("ApplyAllNotes", new string[] { string.Join("###", notes) });
                    break;
                  }
                }
              }
            }

            if (!string.IsNullOrEmpty(context.SelectedBookmarkVal))
            {
              // SelectedBookmarkVal holds "value#image path", and the image decides the jump. The
              // highlight icon uses MoveToBookmark with "true"; any other image uses
              // MoveToBookmarkNew. Without a '#' there is no jump.
              string[] bookmark = context.SelectedBookmarkVal.Split(new char[] { '#' });
              string imagePath = string.Empty;
              if (bookmark.Length > 1)
                imagePath = bookmark[1];
              context.SelectedBookmarkVal = bookmark[0];

              if (!string.IsNullOrEmpty(imagePath))
              {
                if (imagePath.Equals("\\Images\\Highlight.png"))
                {
                  this.browseArticle.InvokeScript("MoveToBookmark", new string[] { context.SelectedBookmarkVal, "true" });                  
                }
                else
                {
                  this.browseArticle.InvokeScript("MoveToBookmarkNew", new string[] { context.SelectedBookmarkVal });
                }
              }

              // Cleared so that a later load does not jump to the same place again.
              context.SelectedBookmarkVal = string.Empty;
            }
          }
        }
      }
    }

    /// <summary>
    /// Handles the Click event of the btnHighlight control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
    private void btnHighlight_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // 5 MB is 5,242,880 bytes. Silverlight only grants IncreaseQuotaTo from a user-initiated
        // handler such as this click, and it asks the user first. The result is ignored, so the
        // highlight goes ahead even if the request is refused.
        long requiredIncrease = 1024 * 1024 * 5;
        using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
        {
          if (isoStore.AvailableFreeSpace < requiredIncrease)
          {
            if (isoStore.IncreaseQuotaTo(isoStore.Quota + requiredIncrease))
            {            
            }
            else
            {
            }
          }
        }
      }
      catch (IsolatedStorageException isx)
      {
        MessageBox.Show(isx.Message);
      }

      // SelectedCommand is set before the script call because the page replies through
      // browseArticle_ScriptNotify. That handler falls back to this value when the reply carries
      // no "command=".
      this.SelectedCommand = 1;
      this.browseArticle.InvokeScript("HightlightSelectedTextEN");
    }

    /// <summary>
    /// Handles the Click event of the btnBookMark control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
    private void btnBookMark_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        long requiredIncrease = 1024 * 1024 * 5;
        using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
        {
          if (isoStore.AvailableFreeSpace < requiredIncrease)
          {
            if (isoStore.IncreaseQuotaTo(isoStore.Quota + requiredIncrease))
            {
            }
            else
            {
            }
          }
        }
      }
      catch (IsolatedStorageException isx)
      {
        MessageBox.Show(isx.Message);
      }

      // 0 marks a plain bookmark.
      this.SelectedCommand = 0;
      this.browseArticle.InvokeScript("GetSelectedTextEN");
    }

    /// <summary>
    /// Handles the Click event of the btnNote control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
    private void btnNote_Click(object sender, RoutedEventArgs e)
    {
      // The note button toggles. A second press closes the popup and gives the browser its
      // visibility back.
      if (addNotePopup.IsOpen)
      {
        addNotePopup.IsOpen = false;
        this.ChangeWebBrowserVisibility();
      }
      else
      {
        try
        {
          long requiredIncrease = 1024 * 1024 * 5;
          using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
          {
            if (isoStore.AvailableFreeSpace < requiredIncrease)
            {
              if (isoStore.IncreaseQuotaTo(isoStore.Quota + requiredIncrease))
              {
              }
              else
              {
              }
            }
          }
        }
        catch (IsolatedStorageException isx)
        {
          MessageBox.Show(isx.Message);
        }

        // 2 makes the page's reply open the note popup.
        this.SelectedCommand = 2;
        this.browseArticle.InvokeScript("GetSelectedTextEN");
      }
    }

    /// <summary>
    /// Handles the Click event of the ClosePopup control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
    private void ClosePopup_Click(object sender, RoutedEventArgs e)
    {
      // Closing ViewImage is paired with one flip of the browser back to visible.
      ViewImage.IsOpen = false;
      ChangeWebBrowserVisibility();
    }

    /// <summary>
    /// Handles the KeyUp event of the LayoutRoot control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="KeyEventArgs" /> instance containing the event data.</param>
    private void LayoutRoot_KeyUp(object sender, KeyEventArgs e)
    {
      // The Back key goes back through the view model's GoBackCommand, passing an empty parameter.
      if (e.Key == Key.Back)
      {
        EncyclopediaViewModel viewModel = LayoutRoot.DataContext as EncyclopediaViewModel;
        if (viewModel != null)
        {
          viewModel.GoBackCommand.Execute("");
        }
      }
    }

    /// <summary>
    /// Called when [text selection menu selection changed].
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="args">The <see cref="SelectionChangedEventArgs" /> instance containing the event data.</param>
    private void OnTextSelectionMenuSelectionChanged(object sender, SelectionChangedEventArgs args)
    {
      ListBox listBox = sender as ListBox;

      if (listBox.SelectedItem != null)
      {
        string sel = string.Empty;
        if ((listBox.SelectedItem as System.Windows.Controls.ListBoxItem).Tag != null)
          sel = (listBox.SelectedItem as System.Windows.Controls.ListBoxItem).Tag as string;

        // Menu items are identified by their Tag string. An item without a Tag gives an empty
        // string and falls to default.
        switch (sel)
        {
          case "Bookmark":
            try
            {
              // Codes 0, 1 and 2 mirror btnBookMark_Click, btnHighlight_Click and btnNote_Click,
              // without the quota request.
              this.SelectedCommand = 0;
              this.browseArticle.InvokeScript("GetSelectedTextEN");
            }
            catch (Exception)
            { }
            break;

          case "Highlight":
            this.SelectedCommand = 1;
            this.browseArticle.InvokeScript("HightlightSelectedTextEN");
            break;

          case "Note":
            this.SelectedCommand = 2;
            this.browseArticle.InvokeScript("GetSelectedTextEN");
            break;

          case "cancel":
            break;

          default:
            break;
        }
        // Cleared so that the same entry can be picked again; this re-enters the handler with null.
        listBox.SelectedItem = null;
      }
    }

    /// <summary>
    /// Handles the SelectionChanged event of the listBox control.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="SelectionChangedEventArgs" /> instance containing the event data.</param>
    private void listBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // The selection is cleared at the end so the same mark can be chosen again. Clearing
      // re-enters this handler with null, which the check below ignores.
      var bookmark = (sender as ListBox).SelectedItem as EpubReader.Bookmark;

      if (bookmark != null)
      {
        if (this.LayoutRoot.DataContext is EncyclopediaViewModel)
        {
          var viewModel = this.LayoutRoot.DataContext as EncyclopediaViewModel;
          // A mark in the open article is scrolled to in place. A mark in another article opens
          // that article through ViewArticlePageCommand, whose page moves to it once loaded.
          if (viewModel.SelectedArticleId == bookmark.Chapter)
          {
            if (bookmark.imageSource.Equals("\\Images\\Highlight.png"))
            {
              this.browseArticle.InvokeScript("MoveToHighlight", new string[] { bookmark.BookmarkValue });
            }
            else if (bookmark.imageSource.Equals("\\Images\\note_add.png"))
            {
              // 3 tells btnNoteSave_Click this is an existing note, so the page is not asked to
              // add it again.
              this.SelectedCommand = 3;
              this.AddNoteTextbox.Text = bookmark.BookmarkValue + ";;;" + bookmark.ID;
              this.browseArticle.InvokeScript("MoveToBookmarkNew", new string[] { bookmark.BookmarkValue });
            }
            else
            {
              this.browseArticle.InvokeScript("MoveToBookmarkNew", new string[] { bookmark.BookmarkValue });
            }

            // Note marks also open the popup prefilled with the stored note text, with the delete
            // button bound to this mark.
            if (bookmark.imageSource.Equals("\\Images\\note_add.png"))
            {
              this.AddNoteTextbox.Tag = bookmark.BookmarkValue + "###" + bookmark.SelectedText;
              this.AddNoteTextbox.Text = bookmark.NoteText;
              this.deleteNote.Visibility = System.Windows.Visibility.Visible;

              Binding binding = new Binding("BookmarkValue");
              binding.Source = bookmark;
              this.deleteNote.SetBinding(Button.CommandParameterProperty, binding);

              this.CenterNotePopup();
              this.addNotePopup.IsOpen = true;
              this.ChangeWebBrowserVisibility();
            }
          }
          else
          {
            App.SelectedBookmarkVal = bookmark.BookmarkValue + "#" + bookmark.imageSource;
            viewModel.ViewArticlePageCommand.Execute(bookmark.Chapter);
          }
        }

        (sender as ListBox).SelectedItem = null;
      }
    }

    /// <summary>
    /// Handles the Click event of the btnNoteSave control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
    private void btnNoteSave_Click(object sender, RoutedEventArgs e)
    {
      string textBoxText = AddNoteTextbox.Text;
      string text = string.Empty;
      string hrefText = string.Empty;

      if (this.AddNoteTextbox.Tag != null)
      {
        // The saved string is the tag, "###", then the note text. When there is no tag, an empty
        // string is saved.
        text = this.AddNoteTextbox.Tag.ToString() + "###" + textBoxText;
        hrefText = text.Split(new string[] { "###" }, StringSplitOptions.None)[0];
      }


      if (this.LayoutRoot.DataContext is EncyclopediaViewModel)
      {
        EncyclopediaViewModel viewModel = this.LayoutRoot.DataContext as EncyclopediaViewModel;

        viewModel.SaveBookMarkData(text, SelectedCommand);

        // For an existing note (3), only the view model is updated.
        if (!SelectedCommand.Equals(3))
          this.browseArticle.InvokeScript("GetSelectedTextAndNotesEN",new string[] { hrefText });

        // Reset to 2 so that a later page reply without "command=" opens a new note.
        SelectedCommand = 2;
        AddNoteTextbox.Text = string.Empty;
        addNotePopup.IsOpen = false;
        ChangeWebBrowserVisibility();
      }
      else
      {
        // On this path the popup stays open and the browser stays hidden.
        MessageBox.Show("Cannot save your notes. Please try later.");
      }
    }

    /// <summary>
    /// Handles the Click event of the deleteNote control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
    private void deleteNote_Click(object sender, RoutedEventArgs e)
    {
      if (addNotePopup.IsOpen)
      {
        addNotePopup.IsOpen = false;
        ChangeWebBrowserVisibility();
      }

      AddNoteTextbox.Text = string.Empty;

      // Deletion itself runs through deleteNote's bound CommandParameter. The reload lets the
      // page's window.onload notification reapply whatever marks remain.
      this.browseArticle.InvokeScript("ReloadPage");
    }
    /// <summary>
    /// Handles the Click event of the Button control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
    private void Button_Click(object sender, RoutedEventArgs e)
    {
      AddNoteTextbox.Text = string.Empty;
      addNotePopup.IsOpen = false;
      ChangeWebBrowserVisibility();
      // Cancelling resets to 0, the plain-bookmark code.
      this.SelectedCommand = 0;
    }

    /// <summary>
    /// Handles the Click event of the PrevArticle control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
    private void PrevArticleClicked(object sender, RoutedEventArgs e)
    {
      // This handler only requests the storage quota; it does not navigate.
      try
      {
        long requiredIncrease = 1024 * 1024 * 5;
        using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
        {
          if (isoStore.AvailableFreeSpace < requiredIncrease)
          {
            if (isoStore.IncreaseQuotaTo(isoStore.Quota + requiredIncrease))
            {
            }
            else
            {
            }
          }
        }
      }
      catch (IsolatedStorageException isx)
      {
        MessageBox.Show(isx.Message);
      }
    }

    #region Navigation Sections
    /// <summary>
    /// Handles the Click event of the Books control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
    private void Books_Click(object sender, RoutedEventArgs e)
    {
      App.Navigate("/Views/Books.xaml");
    }

    /// <summary>
    /// Handles the Click event of the Encyclopedia control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
    private void Encyclopedia_Click(object sender, RoutedEventArgs e)
    {
      App.Navigate("/Views/Encyclopedia.xaml");
    }

    /// <summary>
    /// Handles the Click event of the Wiki control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
    private void Wiki_Click(object sender, RoutedEventArgs e)
    {
      App.Navigate("/Views/Wiki.xaml");
    }

    /// <summary>
    /// Handles the Click event of the btnVistWebsite control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
    private void btnVistWebsite_Click(object sender, RoutedEventArgs e)
    {
      App.Navigate("/Views/Website.xaml");
    }

    /// <summary>
    /// Handles the Click event of the btnViewHome control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
    private void btnViewHome_Click(object sender, RoutedEventArgs e)
    {
      App.Navigate("/Views/Home.xaml");
    }

    /// <summary>
    /// Handles the Closing event of the fw control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="CancelEventArgs" /> instance containing the event data.</param>
    private void fw_Closing(object sender, CancelEventArgs e)
    {
      // Closing any floating picture window undoes the flip made when it opened.
      ChangeWebBrowserVisibility();
    }
    #endregion

    /// <summary>
    /// Handles the MouseLeftButtonDown event of the ViewBookMarks control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs" /> instance containing the event data.</param>
    private void ViewBookMarks_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      // The three panels are exclusive. Clicking the open one hides it together with MainGrid.
      if (this.ViewBookMarkGrid.Visibility == System.Windows.Visibility.Collapsed)
      {
        this.MainGrid.Visibility = System.Windows.Visibility.Visible;
        this.ViewBookMarkGrid.Visibility = System.Windows.Visibility.Visible;
        this.ViewHighlightGrid.Visibility = System.Windows.Visibility.Collapsed;
        this.ViewNotesGrid.Visibility = System.Windows.Visibility.Collapsed;
      }
      else
      {
        this.MainGrid.Visibility = System.Windows.Visibility.Collapsed;
        this.ViewBookMarkGrid.Visibility = System.Windows.Visibility.Collapsed;
      }
    }

    /// <summary>
    ///  ViewHighlights_MouseLeftButtonDown
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs" /> instance containing the event data.</param>
    private void ViewHighlights_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      if (this.ViewHighlightGrid.Visibility == System.Windows.Visibility.Collapsed)
      {
        this.MainGrid.Visibility = System.Windows.Visibility.Visible;
        this.ViewBookMarkGrid.Visibility = System.Windows.Visibility.Collapsed;
        this.ViewHighlightGrid.Visibility = System.Windows.Visibility.Visible;
        this.ViewNotesGrid.Visibility = System.Windows.Visibility.Collapsed;
      }
      else
      {
        this.MainGrid.Visibility = System.Windows.Visibility.Collapsed;
        this.ViewHighlightGrid.Visibility = System.Windows.Visibility.Collapsed;
      }
    }

    /// <summary>
    ///  ViewNotes_MouseLeftButtonDown
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs" /> instance containing the event data.</param>
    private void ViewNotes_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      if (this.ViewNotesGrid.Visibility == System.Windows.Visibility.Collapsed)
      {
        this.MainGrid.Visibility = System.Windows.Visibility.Visible;
        this.ViewBookMarkGrid.Visibility = System.Windows.Visibility.Collapsed;
        this.ViewHighlightGrid.Visibility = System.Windows.Visibility.Collapsed;
        this.ViewNotesGrid.Visibility = System.Windows.Visibility.Visible;
      }
      else
      {
        this.MainGrid.Visibility = System.Windows.Visibility.Collapsed;
        this.ViewNotesGrid.Visibility = System.Windows.Visibility.Collapsed;
      }
    }

    /// <summary>
    /// Handles the Click event of the ViewNotes control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
    private void ViewNotes_Click(object sender, RoutedEventArgs e)
    {
      // Same toggle as ViewNotes_MouseLeftButtonDown, driven by a click.
      if (this.ViewNotesGrid.Visibility == System.Windows.Visibility.Collapsed)
      {
        this.MainGrid.Visibility = System.Windows.Visibility.Visible;
        this.ViewBookMarkGrid.Visibility = System.Windows.Visibility.Collapsed;
        this.ViewHighlightGrid.Visibility = System.Windows.Visibility.Collapsed;
        this.ViewNotesGrid.Visibility = System.Windows.Visibility.Visible;
      }
      else
      {
        this.MainGrid.Visibility = System.Windows.Visibility.Collapsed;
        this.ViewNotesGrid.Visibility = System.Windows.Visibility.Collapsed;
      }
    }

    /// <summary>
    /// Handles the Click event of the ViewHighlights control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
    private void ViewHighlights_Click(object sender, RoutedEventArgs e)
    {
      if (this.ViewHighlightGrid.Visibility == System.Windows.Visibility.Collapsed)
      {
        this.MainGrid.Visibility = System.Windows.Visibility.Visible;
        this.ViewBookMarkGrid.Visibility = System.Windows.Visibility.Collapsed;
        this.ViewHighlightGrid.Visibility = System.Windows.Visibility.Visible;
        this.ViewNotesGrid.Visibility = System.Windows.Visibility.Collapsed;
      }
      else
      {
        this.MainGrid.Visibility = System.Windows.Visibility.Collapsed;
        this.ViewHighlightGrid.Visibility = System.Windows.Visibility.Collapsed;
      }
    }

    /// <summary>
    /// Handles the Click event of the ViewBookMarks control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
    private void ViewBookMarks_Click(object sender, RoutedEventArgs e)
    {
      if (this.ViewBookMarkGrid.Visibility == System.Windows.Visibility.Collapsed)
      {
        this.MainGrid.Visibility = System.Windows.Visibility.Visible;
        this.ViewBookMarkGrid.Visibility = System.Windows.Visibility.Visible;
        this.ViewHighlightGrid.Visibility = System.Windows.Visibility.Collapsed;
        this.ViewNotesGrid.Visibility = System.Windows.Visibility.Collapsed;
      }
      else
      {
        this.MainGrid.Visibility = System.Windows.Visibility.Collapsed;
        this.ViewBookMarkGrid.Visibility = System.Windows.Visibility.Collapsed;
      }
    }
  }
}
