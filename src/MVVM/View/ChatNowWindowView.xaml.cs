/*
 * Runs a live support chat window over a Discord bot connection. The constructor starts an async
 * login that finds or creates a channel for this user under a category and posts a join notice. It
 * then polls that channel every five seconds and appends unseen messages to ChatHistory. Sending
 * goes through the same chat service, followed by an immediate refresh and a five-second button
 * cooldown. Every handler shares _channel, _chatService and _cts, and _channel stays null until
 * initialisation finishes, so sends and refreshes do nothing before then.
 */
using Discord.Rest;
using Discord;
using Color = System.Windows.Media.Color;
using PC_Optimisation_Interface.Theme;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Controls;
using PC_Optimisation_Interface.Authentication;

namespace PC_Optimisation_Interface.MVVM.View
{
    /// <summary>
    /// Interaction logic for ChatNowWindowView.xaml
    /// </summary>
    public partial class ChatNowWindowView : Window
    {
        private DiscordRestClient _client;
        private DiscordLiveChat _chatService;
        private ITextChannel _channel;
        /// <summary>
        /// Ids of messages already shown. A message is added to ChatHistory only the first time its
        /// id appears, so repeated full-history polls never duplicate lines.
        /// </summary>
        private List<ulong> _messageIds = new List<ulong>();

        private const string _botToken = "YOUR_DISCORD_BOT_TOKEN";
        private const ulong _dbChannelId = 1242476964711763998;
        private const ulong _categoryChannelId = 1369031014424510494;

        private DispatcherTimer _pollTimer;
        /// <summary>
        /// Cancelled once, when the window is closed. Every refresh checks it before touching the
        /// channel and again for each message.
        /// </summary>
        private CancellationTokenSource _cts = new CancellationTokenSource();
        private App _appInstance;

        /// <summary>
        /// True from the start of a send until its cooldown ends.
        /// </summary>
        private bool _isSending = false;

        public ChatNowWindowView()
        {
            InitializeComponent();

            this.KeyDown += Window_EnterKeyPressed;

            _appInstance = (App)Application.Current;

            // InitialiseDiscord is async void, so the constructor returns before login completes.
            // The window shows and handlers can fire while _channel is still null.
            InitialiseDiscord();

            UtcTimeText.Text = DateTime.UtcNow.ToString("HH:mm");
        }

        /// <summary>
        /// Enter goes down the same send path as the button. Enter bypasses the disabled button, so
        /// the _isSending flag, not IsEnabled, is what blocks a second send during the cooldown.
        /// </summary>
        private void Window_EnterKeyPressed(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                SendButton_Click(sender, e);
            }
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        private async void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Polling stops first, so a failed leave message can't keep the timer running
                _pollTimer?.Stop();
                // Cancelling makes a refresh that is still running stop at its next token check
                // instead of adding messages to a closing window.
                _cts.Cancel();
                // If initialisation never completed, this call fails. The catch only logs the
                // failure, and finally still closes the window.
                await _chatService.SendChatMessageAsync(_channel, "🔴 User has left the chat.");
                await Task.Delay(100);

                if (_client != null)
                    await _client.LogoutAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error during shutdown: " + ex.Message);
            }
            finally
            {
                Close();
            }
        }

        private async void InitialiseDiscord()
        {
            try
            {
                _client = new DiscordRestClient();
                await _client.LoginAsync(TokenType.Bot, _botToken);

                _chatService = new DiscordLiveChat(_client);

                UserAccount login = _appInstance.GetUserAccount();
                // The username from the app's user account is passed along with _dbChannelId and
                // _categoryChannelId to pick this user's channel.
                _channel = await _chatService.GetOrCreateUserChatChannelAsync(_dbChannelId, login.username, _categoryChannelId);
                await _chatService.SendChatMessageAsync(_channel, "🔵 User has joined the chat.");

                // Polling starts only after the channel is known and the join notice is sent. Any
                // failure above skips polling and marks the window disconnected.
                StartPollingMessages();
                SetConnectionStatus(true);
            }
            catch (Exception ex)
            {
                Console.WriteLine("InitialiseDiscord error: " + ex.ToString());
                SetConnectionStatus(false);
            }
        }

        private async void StartPollingMessages()
        {
            try
            {
                // One refresh runs straight away, so existing history appears without waiting for
                // the first tick.
                await RefreshMessagesAsync(_cts.Token);

                _pollTimer = new DispatcherTimer
                {
                    Interval = TimeSpan.FromSeconds(5)
                };
                // Each tick catches its own exceptions, because an exception leaving an async void
                // lambda would not reach the outer try.
                _pollTimer.Tick += async (s, e) =>
                {
                    try
                    {
                        await RefreshMessagesAsync(_cts.Token);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.ToString());
                    }
                };
                _pollTimer.Start();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        private async Task RefreshMessagesAsync(CancellationToken token)
        {
            try
            {
                token.ThrowIfCancellationRequested();
                // The clock text is updated on every poll, so it moves in five-second steps.
                UtcTimeText.Text = DateTime.UtcNow.ToString("HH:mm");

                if (_channel == null) return;

                // Fetches the whole channel history each time. Ordering by timestamp keeps new
                // lines in the order they were posted.
                var messages = await _chatService.GetAllMessagesAsync(_channel);
                var sortedMessages = messages.OrderBy(m => m.Timestamp);

                foreach (var msg in sortedMessages)
                {
                    token.ThrowIfCancellationRequested();

                    // This loop runs on the dispatcher thread with no await inside, so overlapping
                    // ticks cannot both add the same message.
                    if (!_messageIds.Contains(msg.Id))
                    {
                        _messageIds.Add(msg.Id);

                        // The user's text and the join and leave notices are all posted through
                        // the bot, so bot-authored messages are labelled You and shown in light
                        // grey. Everyone else appears by username in white.
                        ChatHistory.Items.Add(new TextBlock
                        {
                            Text = msg.Author.IsBot ? $"You: {msg.Content}" : $"{msg.Author.Username}: {msg.Content}",
                            Foreground = msg.Author.IsBot ? Brushes.LightGray : Brushes.White,
                            TextWrapping = TextWrapping.Wrap,
                            Margin = new Thickness(0, 5, 0, 5),
                            FontFamily = new FontFamily("Segoe UI")
                        });

                        ScrollToBottomIfNeeded();
                        // Connected is set again only when a new message arrives. A poll that
                        // succeeds with nothing new leaves an earlier Disconnected state in place.
                        SetConnectionStatus(true);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                SetConnectionStatus(false);
            }
        }

        private async void SendButton_Click(object sender, RoutedEventArgs e)
        {
            try 
            {
                if (_isSending)
                    return; // Ignore if already sending

                // Whitespace-only input is ignored without feedback, and so is a send attempted
                // before the channel exists.
                if (!string.IsNullOrWhiteSpace(MessageBox.Text) && _channel != null)
                {
                    _isSending = true;
                    SendButton.IsEnabled = false;

                    // Captured before the countdown overwrites the button content, so it can be
                    // restored afterwards.
                    string originalText = SendButton.Content.ToString();
                    string text = MessageBox.Text.Trim();
                    await _chatService.SendChatMessageAsync(_channel, text);
                    MessageBox.Text = string.Empty;
                    // Refreshing here shows the sent message without waiting up to five seconds
                    // for the next tick.
                    await RefreshMessagesAsync(_cts.Token);

                    // The cooldown shows SEND (5) down to SEND (1), one second each, so about five
                    // seconds pass before another send is accepted.
                    for (int i = 5; i > 0; i--)
                    {
                        SendButton.Content = $"SEND ({i})";
                        await Task.Delay(1000);
                    }

                    SendButton.Content = originalText;
                    SendButton.IsEnabled = true;
                    _isSending = false;
                    SetConnectionStatus(true);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                SetConnectionStatus(false);
                // A failed send frees the button, so the user can try again
                SendButton.IsEnabled = true;
                _isSending = false;
            }
        }

        private void ScrollToBottomIfNeeded()
        {
            // Auto-scrolls only when the view is within 50 units of the bottom. For example,
            // ScrollableHeight 400 with VerticalOffset 370 leaves 30, so it scrolls. An offset of
            // 200 leaves 200, so the user's position is kept.
            if (ChatScrollViewer.ScrollableHeight - ChatScrollViewer.VerticalOffset < 50)
                ChatScrollViewer.ScrollToEnd();
        }

        private void InfoButton_Click(object sender, RoutedEventArgs e)
        {
            OutputDialogMessage outputDialog = new OutputDialogMessage("If you’re messaging outside our working hours, please leave your message and check back later for a reply. Chats remain open for 24 hours. We’ll never ask for your password or payment details here.");
            outputDialog.Owner = this;
            outputDialog.ShowDialog();
        }

        private void SetConnectionStatus(bool connected)
        {
            // If either element is null, nothing is changed.
            if (ConnectionIndicator == null || ConnectionStatusText == null)
                return;

            // Green means connected and red means disconnected. A new brush is created on each
            // call.
            var color = (Color)ColorConverter.ConvertFromString(connected ? "#00FE8C" : "#FF0000");
            ConnectionIndicator.Fill = new SolidColorBrush(color);
            ConnectionStatusText.Text = connected ? "Connected" : "Disconnected";
        }
    }
}
