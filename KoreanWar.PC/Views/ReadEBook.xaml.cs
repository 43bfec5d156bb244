/*
 * Code-behind for a reading page that shows a book chapter in the browser control browseBook and
 * connects its page script to the ReadEbookViewModel held in LayoutRoot.DataContext. The settings
 * toggles restyle a sample TextBlock and store font size, margin and color mode in the view model.
 * Toolbar buttons and the selection menu set SelectedCommand and then call a script function; the
 * script answers later through browseBook_ScriptNotify, which reads that field to decide whether
 * the answer becomes a bookmark, a highlight, a new note or an edited note. Popups and the image
 * window hide the browser through ChangeWebBrowserVisibility, which flips a shared flag, so every
 * opening call must be matched by a closing call.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using KoreanWar.PC.ViewModels;
using KoreanWar.PC.Controls;
using EpubReader;
using System.Windows.Navigation;
using System.Windows.Input;
using System.Linq;
using System.Windows.Data;
using System.IO.IsolatedStorage;

namespace KoreanWar.PC.Views
{
    public partial class ReadEBook : Page
    {
        /// <summary>
        /// Decides what the next ChangeWebBrowserVisibility call does: true means hide the browser,
        /// false means show it again. The constructor sets it to true, so the first popup hides the
        /// browser and the call that closes it shows the browser again.
        /// </summary>
        private bool _toggle;
        /// <summary>
        /// Command code read by browseBook_ScriptNotify when the page script answers. This file
        /// uses 0 for a bookmark, 1 for a highlight, 2 for a new note and 3 for editing an existing
        /// note. A "#command=n" part in a script message overwrites it.
        /// </summary>
        private int SelectedCommand = 0;
        private int HighLightCount = 0;

        /// <summary>
        /// If InitializeComponent throws, the user sees a message and the Loaded handler is never
        /// attached. _toggle is still set afterwards in both cases.
        /// </summary>
        public ReadEBook()
        {
            try
            {
                InitializeComponent();
                this.Loaded += new RoutedEventHandler(ReadEBook_Loaded);
            }
            catch (Exception)
            {
                MessageBox.Show("An error Occured during book Loading. Please try it later.");
            }
            _toggle = true;
        }

        void ReadEBook_Loaded(object sender, RoutedEventArgs e)
        {
            // if we're out of browser set the title to so that it's the same as the out-of-browser name.
            // this is to work around the correct maximised window title shown in OOB
            if (App.Current.IsRunningOutOfBrowser)
            {
                App.Current.MainWindow.Title = "Korean War Collection - Read Book";
            }
        }

        /*Font Size*/
        private void btnSize1_Checked(object sender, RoutedEventArgs e)
        {
            // sampleText is found by name and may be null. In that case only the view model's font
            // size changes. The five size toggles map 16, 20, 24, 30 and 40 pixels to Small,
            // Medium, Large, XLarge and XXLarge.
            TextBlock sampleText = (TextBlock)this.FindName("sampleText");

            if (sampleText != null)
            {
                sampleText.FontSize = 16;
            }
            ((ReadEbookViewModel)this.LayoutRoot.DataContext).FontSize = EpubReader.Enums.FontSizes.Small;
        }

        /// <summary>
        /// Same pattern as btnSize1_Checked: 20 pixels on the sample and Medium in the view model.
        /// </summary>
        private void btnSize2_Checked(object sender, RoutedEventArgs e)
        {
            TextBlock sampleText = (TextBlock)this.FindName("sampleText");

            if (sampleText != null)
            {
                sampleText.FontSize = 20;
            }
            ((ReadEbookViewModel)this.LayoutRoot.DataContext).FontSize = EpubReader.Enums.FontSizes.Medium;
        }

        /// <summary>
        /// 24 pixels on the sample and Large in the view model.
        /// </summary>
        private void btnSize3_Checked(object sender, RoutedEventArgs e)
        {
            TextBlock sampleText = (TextBlock)this.FindName("sampleText");

            if (sampleText != null)
            {
                sampleText.FontSize = 24;
            }
            ((ReadEbookViewModel)this.LayoutRoot.DataContext).FontSize = EpubReader.Enums.FontSizes.Large;
        }

        /// <summary>
        /// 30 pixels on the sample and XLarge in the view model.
        /// </summary>
        private void btnSize4_Checked(object sender, RoutedEventArgs e)
        {
            TextBlock sampleText = (TextBlock)this.FindName("sampleText");

            if (sampleText != null)
            {
                sampleText.FontSize = 30;
            }
            ((ReadEbookViewModel)this.LayoutRoot.DataContext).FontSize = EpubReader.Enums.FontSizes.XLarge;
        }

        /// <summary>
        /// 40 pixels on the sample and XXLarge in the view model, the largest of the five.
        /// </summary>
        private void btnSize5_Checked(object sender, RoutedEventArgs e)
        {
            TextBlock sampleText = (TextBlock)this.FindName("sampleText");

            if (sampleText != null)
            {
                sampleText.FontSize = 40;
            }
            ((ReadEbookViewModel)this.LayoutRoot.DataContext).FontSize = EpubReader.Enums.FontSizes.XXLarge;
        }

        /*End Font Size*/

        /*Margin*/
        private void btnMargin1_Checked(object sender, RoutedEventArgs e)
        {
            // The margin toggles run from wide to none: btnMargin1 pads the sample by 20 on every
            // side and stores M20, and btnMargin5 pads by 0 and stores M0. A sample that FindName
            // does not find is skipped.
            Thickness m = new Thickness(20);
            TextBlock sampleText = (TextBlock)this.FindName("sampleText");

            if (sampleText != null)
            {
                sampleText.Padding = m;
            }
            ((ReadEbookViewModel)this.LayoutRoot.DataContext).Margin = EpubReader.Enums.Margins.M20;
        }

        /// <summary>
        /// Uniform padding of 15 on the sample and M15 in the view model.
        /// </summary>
        private void btnMargin2_Checked(object sender, RoutedEventArgs e)
        {
            Thickness m = new Thickness(15);
            TextBlock sampleText = (TextBlock)this.FindName("sampleText");

            if (sampleText != null)
            {
                sampleText.Padding = m;
            }
            ((ReadEbookViewModel)this.LayoutRoot.DataContext).Margin = EpubReader.Enums.Margins.M15;
        }

        /// <summary>
        /// Uniform padding of 10 on the sample and M10 in the view model.
        /// </summary>
        private void btnMargin3_Checked(object sender, RoutedEventArgs e)
        {
            Thickness m = new Thickness(10);
            TextBlock sampleText = (TextBlock)this.FindName("sampleText");

            if (sampleText != null)
            {
                sampleText.Padding = m;
            }
            ((ReadEbookViewModel)this.LayoutRoot.DataContext).Margin = EpubReader.Enums.Margins.M10;
        }

        /// <summary>
        /// Uniform padding of 5 on the sample and M5 in the view model.
        /// </summary>
        private void btnMargin4_Checked(object sender, RoutedEventArgs e)
        {
            Thickness m = new Thickness(5);
            TextBlock sampleText = (TextBlock)this.FindName("sampleText");

            if (sampleText != null)
            {
                sampleText.Padding = m;
            }
            ((ReadEbookViewModel)this.LayoutRoot.DataContext).Margin = EpubReader.Enums.Margins.M5;
        }

        /// <summary>
        /// No padding on the sample and M0 in the view model.
        /// </summary>
        private void btnMargin5_Checked(object sender, RoutedEventArgs e)
        {
            Thickness m = new Thickness(0);
            TextBlock sampleText = (TextBlock)this.FindName("sampleText");

            if (sampleText != null)
            {
                sampleText.Padding = m;
            }
            ((ReadEbookViewModel)this.LayoutRoot.DataContext).Margin = EpubReader.Enums.Margins.M0;
        }

        /*End Margin*/

        /*Background & Table Style*/
        private void btnWhite_Checked(object sender, RoutedEventArgs e)
        {
            // Day mode puts a white background on BackGrid and black text on the sample. Either
            // element may be missing, and the view model is still set to DayTime.
            Grid BackGrid = (Grid)this.FindName("BackGrid");

            if (BackGrid != null)
            {
                BackGrid.Background = new SolidColorBrush(Colors.White);
            }

            TextBlock sampleText = (TextBlock)this.FindName("sampleText");

            if (sampleText != null)
            {
                sampleText.Foreground = new SolidColorBrush(Colors.Black);
            }
            ((ReadEbookViewModel)this.LayoutRoot.DataContext).ColorMode = EpubReader.Enums.ColorMode.DayTime;
        }

        private void btnSepia_Checked(object sender, RoutedEventArgs e)
        {
            // An opaque color (alpha 255) built from its three channels. It is used as the
            // background, with black text on the sample.
            Color sepia = new Color();
            sepia.A = 255;
            sepia.R = 215;
            sepia.G = 213;
            sepia.B = 190;

            Grid BackGrid = (Grid)this.FindName("BackGrid");

            if (BackGrid != null)
            {
                BackGrid.Background = new SolidColorBrush(sepia);
            }

            TextBlock sampleText = (TextBlock)this.FindName("sampleText");

            if (sampleText != null)
            {
                sampleText.Foreground = new SolidColorBrush(Colors.Black);
            }
            ((ReadEbookViewModel)this.LayoutRoot.DataContext).ColorMode = EpubReader.Enums.ColorMode.Sepia;
        }

        /// <summary>
        /// Night mode reverses day mode: black background and white sample text, with NightTime
        /// stored.
        /// </summary>
        private void btnBlack_Checked(object sender, RoutedEventArgs e)
        {
            Grid BackGrid = (Grid)this.FindName("BackGrid");

            if (BackGrid != null)
            {
                BackGrid.Background = new SolidColorBrush(Colors.Black);
            }

            TextBlock sampleText = (TextBlock)this.FindName("sampleText");

            if (sampleText != null)
            {
                sampleText.Foreground = new SolidColorBrush(Colors.White);
            }
            ((ReadEbookViewModel)this.LayoutRoot.DataContext).ColorMode = EpubReader.Enums.ColorMode.NightTime;
        }

        /// <summary>
        /// Checks the toggles that match the view model's settings when the settings popup opens;
        /// their Checked handlers restyle the sample text.
        /// </summary>
        private void ViewerSettingsPopup_Opened(object sender, EventArgs e)
        {
            ReadEbookViewModel vm = this.LayoutRoot.DataContext as ReadEbookViewModel;
            RadioButton[] sizes = { btnSize1, btnSize2, btnSize3, btnSize4, btnSize5 };
            RadioButton[] margins = { btnMargin1, btnMargin2, btnMargin3, btnMargin4, btnMargin5 };
            RadioButton[] colors = { btnWhite, btnSepia, btnBlack };

            // Each enum value is cast to an index into its array, so the array order must match
            // the enum's numeric order. For example, btnMargin1 comes first, so M20 must be margin
            // value 0. A value outside 0–4 (or 0–2 for colors) throws IndexOutOfRangeException.
            // Setting IsChecked raises the matching Checked handler, which restyles the sample and
            // writes the same value back to the view model.
            sizes[(int)vm.FontSize].IsChecked = true;
            margins[(int)vm.Margin].IsChecked = true;
            colors[(int)vm.ColorMode].IsChecked = true;
        }

        /// <summary>
        /// Hides the browser before a popup or the image window is shown, and shows it again on the
        /// next call. Hiding also calls Redraw on WBB1. Because each call flips _toggle, an
        /// unmatched call leaves the browser shown while a popup is open, or hidden after it
        /// closes.
        /// </summary>
        private void ChangeWebBrowserVisibility()
        {
            if (_toggle)
            {
                this.WBB1.Redraw();
                if (browseBook != null)
                {
                    browseBook.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                if (browseBook != null)
                {
                    browseBook.Visibility = Visibility.Visible;
                }
            }
            _toggle = !_toggle;
        }

        /// <summary>
        /// Dispatches messages sent by the page script. Some are ignored: "Rowan " traces,
        /// "keynum:8" and the two chapter names. Other messages are handled: "window.onload"
        /// reapplies stored marks, "data:" opens an image window, "Percent:" reports progress and a
        /// leading '#' loads a chapter. Any other message is a selection result that
        /// SelectedCommand turns into a note popup or a saved mark. vm stays null when the data
        /// context is not a ReadEbookViewModel.
        /// </summary>
        private void browseBook_ScriptNotify(object sender, NotifyEventArgs e)
        {
            ReadEbookViewModel vm = null;

            if (LayoutRoot.DataContext != null)
            {
                if (LayoutRoot.DataContext is ReadEbookViewModel)
                {
                    vm = this.LayoutRoot.DataContext as ReadEbookViewModel;
                }
            }

            // A null or empty message is ignored.
            if (!string.IsNullOrEmpty(e.Value))
            {
                if (e.Value == "window.onload")
                {
                    // The script reports that its page has loaded, which is when stored
                    // highlights, notes and a pending bookmark can be applied.
                    this.browseBook_Navigated();
                }
                else if (e.Value.StartsWith("Rowan "))
                {
                    //avoid Js trigger (the page script's trace messages)
                    return;
                }
                else if (e.Value == "keynum:8")
                {
                    return;
                }
                else if (e.Value.ToLower().StartsWith("data:"))
                {
                    // Keeps everything after the "base64," marker. For
                    // "data:image/png;base64,AAAA" the marker starts at index 15, so the substring
                    // starts at 22 and "AAAA" is decoded. Without the marker, IndexOf returns -1
                    // and the substring starts at index 6.
                    string baseVal = e.Value.Substring(e.Value.IndexOf("base64,") + 7);
                    var bytes = Convert.FromBase64String(baseVal);
                    var stream = new System.IO.MemoryStream(bytes);
                    System.Windows.Media.Imaging.BitmapImage bitmap = new System.Windows.Media.Imaging.BitmapImage();
                    bitmap.SetSource(stream);
                    RequiredRoot.UseLayoutRounding = false;
                    // The decoded bitmap is shown in a floating window titled with the current
                    // chapter's title.
                    FloatableWindow1 fw = new FloatableWindow1(bitmap);
                    fw.Title = vm.ChapterTitle;
                    fw.ResizeMode = ResizeMode.CanResize;
                    double actualWidth = 700;
                    double actualHeight = 700;
                    // Centers a 700×700 box on the host content. A host 1280 wide gives left = 640
                    // − 350 = 290; a narrower host gives a negative value. The window itself is
                    // then sized 400×400 with fixed offsets.
                    double left = (Application.Current.Host.Content.ActualWidth / 2) - (actualWidth / 2);
                    double top = (Application.Current.Host.Content.ActualHeight / 2) - (actualHeight / 2);

                    fw.SetValue(Canvas.LeftProperty, left);
                    fw.SetValue(Canvas.TopProperty, top);

                    fw.Height = 400;
                    fw.Width = 400;

                    fw.VerticalOffset = 400;
                    fw.HorizontalOffset = 300;

                    // RequiredRoot, whose layout rounding was turned off above, is given to the
                    // window as its parent layout root.
                    fw.ParentLayoutRoot = RequiredRoot;

                    // Closing the window calls ChangeWebBrowserVisibility again. That matches the
                    // call just below, which hides the browser before the window is shown.
                    fw.Closing += new EventHandler<System.ComponentModel.CancelEventArgs>(fw_Closing);
                    this.ChangeWebBrowserVisibility();

                    fw.Show();

                }
                else if (e.Value.Equals("NextChapter"))
                {
                    return;
                }
                else if (e.Value.Equals("PreviousChapter"))
                {
                    return;
                }
                else if (e.Value.StartsWith("Percent:"))
                {
                    string percent = e.Value.Replace("Percent:", "");
                    string[] pSplit = percent.Split(';');

                    // Expects "Percent:a;b" with two numbers, so "Percent:12.5;40" gives 12.5 and
                    // 40, whatever the culture's decimal separator. A missing second part throws
                    // IndexOutOfRangeException.
                    vm.ApplyBookRead(float.Parse(pSplit[0], System.Globalization.CultureInfo.InvariantCulture), float.Parse(pSplit[1], System.Globalization.CultureInfo.InvariantCulture));
                }
                    /**Load a chapter based on href**/
                else if (string.Compare("#", 0, e.Value, 0, 1) == 0)
                {
                    if (vm != null)
                        vm.LoadChapter(e.Value);
                }
                else
                {
                    // The message is "bookmarkValue#selectedText", optionally carrying a command.
                    // For "abc#command=2" the parts are "abc" and "command=2", and SelectedCommand
                    // becomes 2. Int32.Parse throws FormatException when the text after "command="
                    // is not a number. Without such a part, the value set by the last button or
                    // menu choice is used.
                    string[] cmdSplit = e.Value.Split('#');

                    //we capture command variable in scriptNotify only if it is Notes
                    //capture it only for notes,highlights n goto we will use instance var
                    if (cmdSplit.Length > 1)
                    {
                        if (cmdSplit[1].StartsWith("command="))
                            SelectedCommand = Int32.Parse(cmdSplit[1].Replace("command=", string.Empty));
                    }

                    // New note. Tag keeps only the first two parts, so "bm#some text#more" becomes
                    // "bm#some text". The delete button is hidden because nothing is stored yet,
                    // and the popup opens centered with the browser hidden.
                    if (SelectedCommand.Equals(2))
                    {
                        string bookmarkValue = string.Empty;
                        string selectedText = string.Empty;

                        if (cmdSplit.Length > 0)
                            bookmarkValue = cmdSplit[0];

                        if (cmdSplit.Length > 1)
                            selectedText = cmdSplit[1];

                        AddNoteTextbox.Tag = (bookmarkValue + "#" + selectedText);
                        deleteNote.Visibility = Visibility.Collapsed;
                        this.CenterPopup();
                        this.addNotePopup.IsOpen = true;
                        this.ChangeWebBrowserVisibility();

                    }
                    else if (SelectedCommand.Equals(3))
                    {
                        var bookmarkValue = cmdSplit[0];
                        var matched = vm.Notes.Where(field => field.BookmarkValue.Equals(bookmarkValue));

                        if (matched.Any())
                        {
                            Bookmark note = matched.First();

                            AddNoteTextbox.Tag = (note.BookmarkValue + "#" + note.SelectedText);
                            AddNoteTextbox.Text = note.NoteText;

                            // The binding gives deleteNote's command parameter this note's
                            // BookmarkValue, so the button acts on the note being shown.
                            Binding binding = new Binding("BookmarkValue") { Source = note };
                            deleteNote.Visibility = Visibility.Visible;
                            BindingOperations.SetBinding(deleteNote, Button.CommandParameterProperty, binding);
                            this.CenterPopup();
                            this.addNotePopup.IsOpen = true;
                            this.ChangeWebBrowserVisibility();
                        }

                    }
                    else
                    {
                        if (e.Value.Equals("PreviousChapter") || e.Value.Equals("NextChapter"))
                        {
                            //ignore saving bookmark of previous n next Chapter
                        }
                        else
                        {
                            if (vm != null)
                            {
                                // Bookmarks (0) and highlights (1) are saved straight from the
                                // whole message. This page is passed as the third argument, where
                                // the note save passes null.
                                vm.SaveBookMarkData(e.Value, SelectedCommand, this);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Restores the browser that was hidden before the image window was shown.
        /// </summary>
        void fw_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.ChangeWebBrowserVisibility();
        }

        /// <summary>
        /// Centers the ViewImage popup as a 200×46 box. A host 800×600 gives offsets 300 and 277.
        /// An offset is changed only when positive, so on a host too small for the box the previous
        /// offset stays.
        /// </summary>
        void CenterImagePopup()
        {
            double actualWidth = 200;
            double actualHeight = 46;
            double left = (Application.Current.Host.Content.ActualWidth / 2) - (actualWidth / 2);
            double top = (Application.Current.Host.Content.ActualHeight / 2) - (actualHeight / 2);

            if (left > 0)
                this.ViewImage.HorizontalOffset = left;
            if (top > 0)
                this.ViewImage.VerticalOffset = top;
        }

        /// <summary>
        /// Runs when the page script reports window.onload. It reapplies every mark stored for the
        /// open chapter and moves to a bookmark chosen in another chapter. Nothing happens unless
        /// the view model exists and ChapterName is non-empty. A mark belongs to the chapter when
        /// its ChapterTitle, with leading '#' removed, equals the view model's ChapterTitle.
        /// </summary>
        private void browseBook_Navigated()
        {
            ReadEbookViewModel vm = this.LayoutRoot.DataContext as ReadEbookViewModel;

            if (vm != null)
            {
                if (!string.IsNullOrEmpty(vm.ChapterName))
                {
                    //Highlight
                    if (vm.Highlighters.Count > 0)
                    {
                        string[] highlighter = vm.Highlighters.Where(h => h.ChapterTitle.TrimStart('#').Equals(vm.ChapterTitle)).Select(h => h.BookmarkValue).ToArray();

                        if (highlighter.Length > 0)
                        {
                            // Highlights go to the script as one string joined by ";;;", for
                            // example "a;;;b" for the two values a and b.
                            this.browseBook.InvokeScript("ApplyHighlights", string.Join(";;;", highlighter));
                        }
                    }

                    //Notes
                    if (vm.Notes.Count > 0)
                    {
                        // Each note becomes "BookmarkValue;;;ID", and the notes are joined with
                        // "###". Notes a (ID 1) and b (ID 2) give "a;;;1###b;;;2".
                        string[] notes = vm.Notes.Where(h => h.ChapterTitle.TrimStart('#').Equals(vm.ChapterTitle)).Select(h => (h.BookmarkValue + ";;;" + h.ID)).ToArray();

                        if (notes.Length > 0)
                            this.browseBook.InvokeScript("ApplyAllNotes", string.Join("###", notes));
                    }

                    //BookMark
                    if (!string.IsNullOrEmpty(vm.SelectedBookmarkVal))
                    {
                        string[] bookmark = vm.SelectedBookmarkVal.Split('#');
                        string imagePath = string.Empty;
                        if (bookmark.Length > 1)
                            imagePath = bookmark[1];

                        // The stored value is "bookmarkValue#imagePath" from
                        // listBox_SelectionChanged. Only the part before '#' is passed to the
                        // script. The image path decides how the mark is moved to.
                        vm.SelectedBookmarkVal = bookmark[0];

                        if (!string.IsNullOrEmpty(imagePath))
                        {
                            // Moved to as listBox_SelectionChanged does in the open chapter: notes by
                            // their note image, highlights and bookmarks by their saved selection.
                            this.browseBook.InvokeScript(imagePath.Equals(@"\Images\note_add.png") ? "MoveToHighlight" : "MoveToBookmarkNew", vm.SelectedBookmarkVal);
                        }
                        // Cleared so that a later load of the same page does not move to the same
                        // mark again.
                        vm.SelectedBookmarkVal = string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// The selected item must be a ListBoxItem whose content is a string; other items fail the
        /// cast. The command is set before the script call because the script answers later through
        /// browseBook_ScriptNotify, which reads SelectedCommand.
        /// </summary>
        private void OnTextSelectionMenuSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            ListBox listBox = sender as ListBox;
            if (listBox.SelectedItem != null)
            {
                String item = (listBox.SelectedItem as ListBoxItem).Content as String;
                // The menu uses the same command codes as the toolbar buttons. Only the bookmark
                // entry catches script errors, and shows their message.
                switch (item)
                {
                    case "BookMark":
                        {
                            try
                            {
                                this.SelectedCommand = 0;
                                this.browseBook.InvokeScript("GetSelectedText");
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(ex.Message);
                            }
                        }
                        break;
                    case "Highs":
                        {
                            this.SelectedCommand = 1;
                            // Asks the page script to highlight the current selection. The
                            // function name must match the script exactly as written here.
                            this.browseBook.InvokeScript("HightlightSelectedText");
                        }
                        break;
                    case "Note":
                        {
                            this.SelectedCommand = 2;
                            this.browseBook.InvokeScript("GetSelectedText");
                        }
                        break;
                }
                //avoid leftover selected Item which restricts reselection
                listBox.SelectedItem = null;
            }
        }

        private void EbookButton_Click(object sender, EventArgs e)
        {
        }

        private void btnHyperlink_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Handles a choice in the bookmark, highlight and note lists (Bookmark items) or in the
        /// search results (SearchContent items). A mark in another chapter is stored for
        /// browseBook_Navigated. A mark in the open chapter is moved to at once.
        /// </summary>
        private void listBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Bookmark item = (sender as ListBox).SelectedItem as Bookmark;
            EpubReader.SearchContent scItem = (sender as ListBox).SelectedItem as EpubReader.SearchContent;

            if (item != null)
            {
                if (LayoutRoot.DataContext is ReadEbookViewModel)
                {
                    var vm = this.LayoutRoot.DataContext as ReadEbookViewModel;

                    // Clears any value left from an earlier choice before deciding whether a new
                    // one is needed.
                    vm.SelectedBookmarkVal = string.Empty;

                    if (vm.ChapterName != item.Chapter)
                    {
                        vm.LoadChapter(item.Chapter);
                        // Stored as "BookmarkValue#imageSource". The chapter's window.onload later
                        // reaches browseBook_Navigated, which splits this value and moves to the
                        // mark.
                        vm.SelectedBookmarkVal = (item.BookmarkValue + "#" + item.imageSource);

                        //avoid leftover selected Item which restricts reselection
                        (sender as ListBox).SelectedItem = null;
                        return;

                    }

                    // The item's image path decides the script call. Highlights and plain
                    // bookmarks use MoveToBookmarkNew. Notes use MoveToHighlight, after setting
                    // SelectedCommand to 3 so the script's answer opens the existing note for
                    // editing.
                    if (item.imageSource.Equals(@"\Images\Highlight.png"))
                    {
                        this.browseBook.InvokeScript("MoveToBookmarkNew", item.BookmarkValue);
                    }
                    else if (item.imageSource.Equals(@"\Images\note_add.png"))
                    {
                        this.SelectedCommand = 3;
                        this.browseBook.InvokeScript("MoveToHighlight", item.BookmarkValue);
                    }
                    else
                    {
                        this.browseBook.InvokeScript("MoveToBookmarkNew", item.BookmarkValue);
                    }
                }
            }
            else if (scItem != null)
            {
                var vm = this.LayoutRoot.DataContext as ReadEbookViewModel;

                if (vm != null)
                {
                    if (vm.ChapterName != scItem.Chapter)
                    {
                        // A hit in another chapter opens that file through the view model's
                        // command. The hit position is not passed on.
                        vm.ViewBookCommand.Execute(scItem.Filename);
                    }
                    else
                    {
                        // The script receives two strings: the searched text and the hit position
                        // as text, for example ["war", "120"].
                        string[] jsVal = { vm.SearchedText, scItem.Position.ToString() };
                        this.browseBook.InvokeScript("FindTextByPosition", jsVal);
                    }
                }
            }

            //avoid leftover selected Item which restricts reselection
            (sender as ListBox).SelectedItem = null;
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
        }

        private void browseBook_LoadCompleted(object sender, NavigationEventArgs e)
        {
        }

        /// <summary>
        /// Cancels the note popup: the text is cleared, the popup closes and the browser is shown
        /// again.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            AddNoteTextbox.Text = string.Empty;
            this.addNotePopup.IsOpen = false;
            //Collapse webbrowse After save
            this.ChangeWebBrowserVisibility();
        }

        /// <summary>
        /// Saves the text typed in the note popup. Only an exactly empty string is rejected, so
        /// text made only of spaces is saved. Every branch closes the popup and calls
        /// ChangeWebBrowserVisibility, matching the call that hid the browser when it opened.
        /// </summary>
        private void btnNoteSave_Click(object sender, RoutedEventArgs e)
        {
            string noteText = AddNoteTextbox.Text;

            string val = string.Empty;
            string bookmarkValue = string.Empty;

            if (noteText != string.Empty)
            {
                if (AddNoteTextbox.Tag != null)
                {
                    // Tag holds "first#second" from the notification, so val becomes
                    // "first#second#note text" and bookmarkValue is "first". A '#' inside the note
                    // text does not change bookmarkValue. When Tag is null, val and bookmarkValue
                    // stay empty, and SaveBookMarkData receives an empty string.
                    val = AddNoteTextbox.Tag.ToString() + "#" + noteText;
                    bookmarkValue = val.Split('#')[0];
                }

                if (LayoutRoot.DataContext is ReadEbookViewModel)
                {
                    ReadEbookViewModel vm = this.LayoutRoot.DataContext as ReadEbookViewModel;
                    vm.SaveBookMarkData(val, SelectedCommand, null);

                    // For a new note, the script is asked to mark the selection with the note's
                    // bookmark value. An edited note (command 3) is already marked on the page.
                    if (!SelectedCommand.Equals(3))
                    {
                        browseBook.InvokeScript("GetSelectedTextAndNotes", bookmarkValue);
                    }

                    // Resets the command to "new note" after any save, including an edit.
                    this.SelectedCommand = 2;
                    AddNoteTextbox.Text = string.Empty;
                    this.addNotePopup.IsOpen = false;
                    this.ChangeWebBrowserVisibility();
                }
                else
                {
                    MessageBox.Show("Cannot save your notes. Please try later.");
                    this.addNotePopup.IsOpen = false;
                    this.ChangeWebBrowserVisibility();
                }
            }
            else
            {
                MessageBox.Show("Notes cannot be set empty!");
                this.addNotePopup.IsOpen = false;
                this.ChangeWebBrowserVisibility();

            }
        }

        /// <summary>
        /// The contents list is loaded only when the data context is a ReadEbookViewModel.
        /// </summary>
        private void btnTOC_Click(object sender, EventArgs e)
        {
            if (LayoutRoot.DataContext is ReadEbookViewModel)
            {
                ReadEbookViewModel vm = this.LayoutRoot.DataContext as ReadEbookViewModel;
                vm.LoadTOC();
            }
        }

        /// <summary>
        /// Marking the event handled stops the right button press from reaching the page's parent
        /// elements.
        /// </summary>
        private void browseBook_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// The left button press is marked handled in the same way.
        /// </summary>
        private void browseBook_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        private void btnHighlight_Click(object sender, RoutedEventArgs e)
        {
            /* Code for space management in isolated storage */
            try
            {
                /* Code for adjusting space */
                // 5 * 1024 * 1024 = 5,242,880 bytes. When less than this is free, the quota is
                // raised by this amount. With a 1 MB quota and 0.5 MB free, the request is for 6
                // MB. Silverlight only allows IncreaseQuotaTo from a user-initiated handler such
                // as this click. The user may refuse, in which case it returns false and the store
                // keeps its size.
                long requiredIncrease = 5 * 1024 * 1024; //5MB
                using (IsolatedStorageFile appStorage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // Determine whether the amount of space available is below the amount needed.
                    if (appStorage.AvailableFreeSpace < requiredIncrease)
                    {
                        appStorage.IncreaseQuotaTo(appStorage.Quota + requiredIncrease);
                    }
                }
            }
            catch (IsolatedStorageException ex)
            {
                // Quota or available space exceeded.
                MessageBox.Show(ex.Message);
            }

            // The quota check does not block the highlight: the command is set and the script is
            // called whether the increase succeeded, was refused or failed.
            SelectedCommand = 1;
            this.browseBook.InvokeScript("HightlightSelectedText");
        }

        /// <summary>
        /// Same 5 MB free-space check as btnHighlight_Click. It then requests the selection with
        /// command 0, so the script's answer is saved as a bookmark.
        /// </summary>
        private void btnBookMark_Click(object sender, RoutedEventArgs e)
        {
            /* Code for space management in isolated storage */
            try
            {
                /* Code for adjusting space */
                long requiredIncrease = 5 * 1024 * 1024; //5MB
                using (IsolatedStorageFile appStorage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // Determine whether the amount of space available is below the amount needed.
                    if (appStorage.AvailableFreeSpace < requiredIncrease)
                    {
                        appStorage.IncreaseQuotaTo(appStorage.Quota + requiredIncrease);
                    }
                }
            }
            catch (IsolatedStorageException ex)
            {
                // Quota or available space exceeded.
                MessageBox.Show(ex.Message);
            }

            this.SelectedCommand = 0;
            this.browseBook.InvokeScript("GetSelectedText");
        }

        /// <summary>
        /// Centers the note popup as a 300×200 box. A host 1024×768 gives left 362 and top 284. A
        /// non-positive result leaves the previous offset.
        /// </summary>
        private void CenterPopup()
        {
            double actualWidth = 300;
            double actualHeight = 200;
            double left = (Application.Current.Host.Content.ActualWidth / 2) - (actualWidth / 2);
            double top = (Application.Current.Host.Content.ActualHeight / 2) - (actualHeight / 2);

            if (left > 0)
                this.addNotePopup.HorizontalOffset = left;
            if (top > 0)
                this.addNotePopup.VerticalOffset = top;
        }

        /// <summary>
        /// Works as a toggle. When the note popup is open, it is closed and the browser shown
        /// again. Otherwise the same quota check runs and the selection is requested with command
        /// 2, so browseBook_ScriptNotify opens the popup for a new note.
        /// </summary>
        private void btnNote_Click(object sender, RoutedEventArgs e)
        {
            if (this.addNotePopup.IsOpen)
            {
                this.addNotePopup.IsOpen = false;
                //Collapse webbrowse After save
                this.ChangeWebBrowserVisibility();
            }
            else
            {
                /* Code for space management in isolated storage */
                try
                {
                    /* Code for adjusting space */
                    long requiredIncrease = 5 * 1024 * 1024; //5MB
                    using (IsolatedStorageFile appStorage = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        // Determine whether the amount of space available is below the amount needed.
                        if (appStorage.AvailableFreeSpace < requiredIncrease)
                        {
                            appStorage.IncreaseQuotaTo(appStorage.Quota + requiredIncrease);
                        }
                    }
                }
                catch (IsolatedStorageException ex)
                {
                    // Quota or available space exceeded.
                    MessageBox.Show(ex.Message);
                }

                SelectedCommand = 2;

                this.browseBook.InvokeScript("GetSelectedText");
            }
        }

        private void browserControl_LoadCompleted(object sender, NavigationEventArgs e)
        {
        }

        /// <summary>
        /// Closes the note popup if it is open, then asks the page script to reload its page.
        /// </summary>
        private void deleteNote_Click(object sender, RoutedEventArgs e)
        {
            if (this.addNotePopup.IsOpen)
            {
                this.addNotePopup.IsOpen = false;
                //Collapse webbrowse After save
                this.ChangeWebBrowserVisibility();
            }
            browseBook.InvokeScript("ReloadPage");
        }

        /// <summary>
        /// Closes the image popup and flips the browser's visibility back.
        /// </summary>
        private void ClosePopup_Click(object sender, RoutedEventArgs e)
        {
            ViewImage.IsOpen = false;
            //Collapse webbrowse After save
            this.ChangeWebBrowserVisibility();
        }

        /// <summary>
        /// Moves to the previous chapter through the view model, passing true as the second
        /// argument.
        /// </summary>
        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            ReadEbookViewModel vm = null;

            if (LayoutRoot.DataContext is ReadEbookViewModel)
            {
                vm = this.LayoutRoot.DataContext as ReadEbookViewModel;
            }
            vm.LoadNextChapter(EpubReader.Enums.Direction.Previous, true);
        }

        /// <summary>
        /// Moves to the next chapter in the same way.
        /// </summary>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            ReadEbookViewModel vm = null;
            if (LayoutRoot.DataContext is ReadEbookViewModel)
            {
                vm = this.LayoutRoot.DataContext as ReadEbookViewModel;
            }

            vm.LoadNextChapter(EpubReader.Enums.Direction.Next, true);
        }

        private void LayoutRoot_KeyUp(object sender, KeyEventArgs e)
        {
        }

        private void Books_Click(object sender, RoutedEventArgs e)
        {
            // Each of these buttons leaves the reader through App.Navigate with a page path
            // relative to the application.
            App.Navigate("/Views/Books.xaml");
        }

        private void Encyclopedia_Click(object sender, RoutedEventArgs e)
        {
            App.Navigate("/Views/Encyclopedia.xaml");
        }

        private void Wiki_Click(object sender, RoutedEventArgs e)
        {
            App.Navigate("/Views/Wiki.xaml");
        }

        private void btnVistWebsite_Click(object sender, RoutedEventArgs e)
        {
            App.Navigate("/Views/Website.xaml");
        }

        private void btnViewHome_Click(object sender, RoutedEventArgs e)
        {
            App.Navigate("/Views/Home.xaml");
        }

        /// <summary>
        /// MainGrid hosts the side panels. Opening the bookmark panel shows MainGrid and hides the
        /// highlight and note panels; a second click hides MainGrid and the panel. Unlike
        /// ViewBookMarks_Click, this version leaves ViewSearchContent as it is.
        /// </summary>
        private void ViewBookMarks_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (ViewBookMarkGrid.Visibility == System.Windows.Visibility.Collapsed)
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
        /// Same toggle for the highlight panel. ViewSearchContent is left as it is.
        /// </summary>
        private void ViewHighlights_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (ViewHighlightGrid.Visibility == System.Windows.Visibility.Collapsed)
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
        /// Same toggle for the note panel. This version also hides the search results.
        /// </summary>
        private void ViewNotes_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (ViewNotesGrid.Visibility == System.Windows.Visibility.Collapsed)
            {
                this.MainGrid.Visibility = System.Windows.Visibility.Visible;
                this.ViewBookMarkGrid.Visibility = System.Windows.Visibility.Collapsed;
                this.ViewSearchContent.Visibility = System.Windows.Visibility.Collapsed;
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
        /// Click version of the note panel toggle; it hides the other three panels when opening.
        /// </summary>
        private void ViewNotes_Click(object sender, RoutedEventArgs e)
        {
            if (ViewNotesGrid.Visibility == System.Windows.Visibility.Collapsed)
            {
                this.MainGrid.Visibility = System.Windows.Visibility.Visible;
                this.ViewBookMarkGrid.Visibility = System.Windows.Visibility.Collapsed;
                this.ViewHighlightGrid.Visibility = System.Windows.Visibility.Collapsed;
                this.ViewSearchContent.Visibility = System.Windows.Visibility.Collapsed;
                this.ViewNotesGrid.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.MainGrid.Visibility = System.Windows.Visibility.Collapsed;
                this.ViewNotesGrid.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Click version of the highlight panel toggle; it hides the search results as well.
        /// </summary>
        private void ViewHighlights_Click(object sender, RoutedEventArgs e)
        {
            if (ViewHighlightGrid.Visibility == System.Windows.Visibility.Collapsed)
            {
                this.MainGrid.Visibility = System.Windows.Visibility.Visible;
                this.ViewBookMarkGrid.Visibility = System.Windows.Visibility.Collapsed;
                this.ViewSearchContent.Visibility = System.Windows.Visibility.Collapsed;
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
        /// Click version of the bookmark panel toggle; it hides the search results as well.
        /// </summary>
        private void ViewBookMarks_Click(object sender, RoutedEventArgs e)
        {
            if (ViewBookMarkGrid.Visibility == System.Windows.Visibility.Collapsed)
            {
                this.MainGrid.Visibility = System.Windows.Visibility.Visible;
                this.ViewBookMarkGrid.Visibility = System.Windows.Visibility.Visible;
                this.ViewSearchContent.Visibility = System.Windows.Visibility.Collapsed;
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
        /// Shows the search results panel only when there is searched text and the panel is
        /// collapsed. Clicking while it is already visible does not hide it.
        /// </summary>
        private void ImageButtonTransparent_Click(object sender, RoutedEventArgs e)
        {
            ReadEbookViewModel vm = null;

            if (this.LayoutRoot.DataContext != null)
            {
                if (LayoutRoot.DataContext is ReadEbookViewModel)
                {
                    vm = this.LayoutRoot.DataContext as ReadEbookViewModel;
                }
            }

            if (vm != null)
            {
                if (!vm.SearchedText.Equals(string.Empty))
                {
                    if (this.ViewSearchContent.Visibility == System.Windows.Visibility.Collapsed)
                    {
                        this.MainGrid.Visibility = System.Windows.Visibility.Visible;
                        this.ViewSearchContent.Visibility = System.Windows.Visibility.Visible;
                        this.ViewHighlightGrid.Visibility = System.Windows.Visibility.Collapsed;
                        this.ViewNotesGrid.Visibility = System.Windows.Visibility.Collapsed;
                        this.ViewBookMarkGrid.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// Closes the search results panel only if it is visible. It then clears the searched text
        /// and calls FindTextByPosition with a fixed text and position "0", in the same two-string
        /// form used for a search hit.
        /// </summary>
        private void ImageButtonTransparent_Click_1(object sender, RoutedEventArgs e)
        {
            if (this.ViewSearchContent.Visibility == System.Windows.Visibility.Visible)
            {
                this.MainGrid.Visibility = System.Windows.Visibility.Collapsed;
                this.ViewSearchContent.Visibility = System.Windows.Visibility.Collapsed;

                ReadEbookViewModel vm = null;

                if (this.LayoutRoot.DataContext != null)
                {
                    if (LayoutRoot.DataContext is ReadEbookViewModel)
                    {
                        vm = this.LayoutRoot.DataContext as ReadEbookViewModel;
                    }
                }

                if (vm != null)
                {
                    vm.SearchedText = string.Empty;
                    string[] jsVal = { "FentaTia", "0" };
                    this.browseBook.InvokeScript("FindTextByPosition", jsVal);
                }

            }
        }

        private void listBoxn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
