// Stand-in for the phone's screen and touch: prints the top page as text, numbering what can be tapped
// or typed into, and reads one command a line (see README). Alerts and prompts are answered on the
// next line.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ZXing.Net.Mobile.Forms;

namespace DeviceStandIn
{
    public class Screen
    {
        readonly Phone _phone;
        readonly ConditionalWeakTable<object, View> _carouselItems = new ConditionalWeakTable<object, View>();
        readonly Queue<object> _dialogs = new Queue<object>();
        List<(string Text, Action Tap, Action<string> Type)> _controls = new List<(string, Action, Action<string>)>();
        string _lastPrinted;

        public Screen(Phone phone)
        {
            _phone = phone;
            phone.Invoke(() =>
            {
                MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) => ShowDialog(alert));
                MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, prompt) => ShowDialog(prompt));
            });
        }

        void ShowDialog(object dialog)
        {
            _dialogs.Enqueue(dialog);
            if (dialog is AlertArguments alert)
            {
                Console.WriteLine($"ALERT: {alert.Title}: {alert.Message} [{alert.Accept ?? ""}] [{alert.Cancel}]");
            }
            else if (dialog is PromptArguments prompt)
            {
                Console.WriteLine($"PROMPT: {prompt.Title}: {prompt.Message} (type the answer, or an empty line to cancel)");
            }
        }

        /// <summary>
        /// Reads commands until "quit" or the end of the input, printing the screen after each.
        /// </summary>
        public void Run(TextReader input)
        {
            PrintIfChanged();
            string line;
            while ((line = input.ReadLine()) != null && line.Trim() != "quit")
            {
                Console.WriteLine("> " + line);
                Command(line.Trim());
                PrintIfChanged();
            }
        }

        void PrintIfChanged()
        {
            string text;
            // Showing a page can start work of its own (a web view loads), so wait until showing it
            // again changes nothing.
            do
            {
                _phone.Settle();
                text = Render();
                _phone.Settle();
            }
            while (text != Render());
            if (text != _lastPrinted)
            {
                Console.Write(text);
                _lastPrinted = text;
            }
        }

        /// <summary>
        /// Carries out one command: a number taps, a number and text types, back, refresh,
        /// network off|on; with a dialog open, the line answers it.
        /// </summary>
        public void Command(string line)
        {
            _phone.Invoke(() =>
            {
                if (_dialogs.Count > 0)
                {
                    Answer(_dialogs.Dequeue(), line);
                    return;
                }

                var parts = line.Split(new[] { ' ' }, 2);
                if (line == "back")
                {
                    Back();
                }
                else if (line == "refresh")
                {
                    var list = Descendants(_phone.TopPage).OfType<ListView>().FirstOrDefault(l => l.IsPullToRefreshEnabled);
                    list?.BeginRefresh();
                }
                else if (parts[0] == "network" && parts.Length == 2)
                {
                    Connectivity.NetworkAccess = parts[1] == "off" ? NetworkAccess.None : NetworkAccess.Internet;
                }
                else if (int.TryParse(parts[0], out var number) && number > 0 && number <= _controls.Count)
                {
                    var control = _controls[number - 1];
                    if (parts.Length == 2 && control.Type != null)
                    {
                        control.Type(parts[1]);
                    }
                    else
                    {
                        control.Tap?.Invoke();
                    }
                }
                else
                {
                    Console.WriteLine("unknown command: " + line);
                }
            });
            _phone.Settle();
        }

        /// <summary>
        /// Taps the first thing on screen whose text holds the given words.
        /// </summary>
        public void Tap(string text)
        {
            var index = _phone.Invoke(() => { Render(); return _controls.FindIndex(c => c.Text.Contains(text)); });
            if (index < 0)
            {
                throw new InvalidOperationException($"nothing to tap reads \"{text}\" on:\n{Render()}");
            }
            Command((index + 1).ToString());
        }

        /// <summary>
        /// Types into the entry whose text or placeholder holds the given words.
        /// </summary>
        public void Type(string placeholder, string text)
        {
            var index = _phone.Invoke(() => { Render(); return _controls.FindIndex(c => c.Type != null && c.Text.Contains(placeholder)); });
            Command($"{index + 1} {text}");
        }

        void Answer(object dialog, string line)
        {
            if (dialog is AlertArguments alert)
            {
                // Any line other than "1" or the accept text, including an empty one, answers the
                // alert as a cancel; a phone's alert stays open until one of its buttons is
                // tapped.
                alert.SetResult(line == "1" || line == alert.Accept);
            }
            else if (dialog is PromptArguments prompt)
            {
                prompt.SetResult(line.Length > 0 ? line : null);
            }
        }

        void Back()
        {
            var navigation = _phone.App.MainPage.Navigation;
            if (navigation.ModalStack.Count > 0)
            {
                navigation.PopModalAsync();
            }
            else
            {
                _phone.App.MainPage.SendBackButtonPressed();
            }
        }

        public string Render() => _phone.Invoke(() =>
        {
            _controls = new List<(string, Action, Action<string>)>();
            var page = _phone.TopPage;
            var text = new StringBuilder($"===== {page?.GetType().Name} =====\n");
            if (page != null)
            {
                Render(page, text, 0);
            }
            foreach (var dialog in _dialogs)
            {
                text.AppendLine(dialog is AlertArguments alert ? $"ALERT: {alert.Title}" : $"PROMPT: {((PromptArguments)dialog).Title}");
            }
            return text.ToString();
        });

        string Control(string text, Action tap, Action<string> type = null)
        {
            _controls.Add((text, tap, type));
            return $"[{_controls.Count}] {text}";
        }

        void Render(Element element, StringBuilder text, int depth)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }

            var pad = new string(' ', depth * 2);
            switch (element)
            {
                case Label label:
                    if (!string.IsNullOrEmpty(label.Text))
                    {
                        text.AppendLine(pad + label.Text);
                    }
                    return;
                case Entry entry:
                    // Setting Text replaces the whole entry in a single change, whereas typing on
                    // a phone changes it one character at a time.
                    text.AppendLine(pad + Control($"entry \"{entry.Text}\" ({entry.Placeholder})", null, typed => entry.Text = typed));
                    return;
                case Button button:
                    text.AppendLine(pad + Control($"<{button.Text}>", ((IButtonController)button).SendClicked));
                    return;
                case ImageButton imageButton:
                    text.AppendLine(pad + Control($"<{Name(imageButton.Source)}>", ((IButtonController)imageButton).SendClicked));
                    return;
                case ZXingBarcodeImageView barcode:
                    // Prints the encoded value, whereas ZXing's view draws the barcode as an
                    // image.
                    text.AppendLine(pad + "QR: " + barcode.BarcodeValue);
                    return;
                case Image image:
                    text.AppendLine(pad + $"({Name(image.Source)})");
                    return;
                case WebView webView:
                    WebBrowser.For(webView).Render(text, pad, Control);
                    return;
                case ListView list:
                    if (list.IsRefreshing)
                    {
                        text.AppendLine(pad + "(refreshing)");
                    }
                    var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                    for (var i = 0; i < cells.Count; i++)
                    {
                        var index = i;
                        var cell = cells[i];
                        Tappable("item:", () => list.NotifyRowTapped(index, cell), (cell as ViewCell)?.View, text, depth);
                    }
                    return;
                case Xamarin.Forms.CarouselView carousel:
                    var items = carousel.ItemsSource as IList;
                    if (items != null && items.Count > 0)
                    {
                        var item = items[Math.Max(0, Math.Min(carousel.Position, items.Count - 1))];
                        var content = _carouselItems.GetValue(item, key =>
                        {
                            var view = (View)carousel.ItemTemplate.CreateContent();
                            view.BindingContext = key;
                            view.Parent = carousel;
                            return view;
                        });
                        Render(content, text, depth);
                    }
                    return;
            }

            var tap = (element as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
            if (tap != null)
            {
                Tappable("tap:", () => tap.SendTapped((View)element), null, text, depth, element);
                return;
            }

            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                Render(child, text, depth);
            }
        }

        /// <summary>
        /// A list item or tappable layout, named by the first line it shows, its content indented
        /// below it.
        /// </summary>
        void Tappable(string kind, Action tap, View content, StringBuilder text, int depth, Element layout = null)
        {
            var index = _controls.Count;
            _controls.Add((kind, tap, null));
            var inner = new StringBuilder();
            foreach (var child in content != null ? new Element[] { content } : ((IElementController)layout).LogicalChildren.ToArray())
            {
                Render(child, inner, depth + 1);
            }
            var lines = inner.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries);
            var name = $"{kind} {lines.FirstOrDefault()?.Trim()}";
            _controls[index] = (name, tap, null);
            text.AppendLine($"{new string(' ', depth * 2)}[{index + 1}] {name}");
            foreach (var line in lines.Skip(1))
            {
                text.AppendLine(line);
            }
        }

        static string Name(ImageSource source) => (source as FileImageSource)?.File ?? source?.ToString();

        static IEnumerable<Element> Descendants(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Descendants));
    }
}
