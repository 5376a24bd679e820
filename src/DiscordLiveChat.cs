using Discord;
using Discord.Rest;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PC_Optimisation_Interface
{
    public class DiscordLiveChat
    {
        private readonly DiscordRestClient _client;

        public DiscordLiveChat(DiscordRestClient client)
        {
            _client = client;
        }

        // The support server is the guild of the channel dbChannelId; each user's channel sits under
        // the category and holds the username as its topic, which finds it again on the next call
        public async Task<ITextChannel> GetOrCreateUserChatChannelAsync(ulong dbChannelId, string username, ulong categoryId)
        {
            IGuildChannel dbChannel = (IGuildChannel)await _client.GetChannelAsync(dbChannelId);
            RestGuild guild = await _client.GetGuildAsync(dbChannel.GuildId);

            IReadOnlyCollection<RestTextChannel> channels = await guild.GetTextChannelsAsync();
            ITextChannel userChannel = channels.FirstOrDefault(channel => channel.CategoryId == categoryId && channel.Topic == username);
            if (userChannel != null)
            {
                return userChannel;
            }

            return await guild.CreateTextChannelAsync("chat-" + username, properties =>
            {
                properties.CategoryId = categoryId;
                properties.Topic = username;
            });
        }

        public async Task SendChatMessageAsync(ITextChannel channel, string message)
        {
            await channel.SendMessageAsync(message);
        }

        public async Task<IEnumerable<IMessage>> GetAllMessagesAsync(ITextChannel channel)
        {
            return await channel.GetMessagesAsync(int.MaxValue).FlattenAsync();
        }
    }
}
