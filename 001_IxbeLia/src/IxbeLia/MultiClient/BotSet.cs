using System;
using System.Collections.Generic;

namespace IxbeLia.MultiClient
{
    /// <summary>A named team of bots: its server, its members, how they join and what they do.</summary>
    public sealed class BotSet
    {
        public string Id = Guid.NewGuid().ToString("N").Substring(0, 12);
        public string Name = "";
        /// <summary>The item whose icon the set shows.</summary>
        public int Icon = 263;
        public string Host = "";
        public int Port = 7777;
        public string ServerPassword = "";
        /// <summary>The lines every member runs, in order, once it is in the world.</summary>
        public List<string> Steps = new List<string>();
        /// <summary>Seconds between two members joining.</summary>
        public float JoinGap = 1.5f;
        /// <summary>Seconds between two steps.</summary>
        public float StepGap = 1.5f;
        /// <summary>The steps run again when a member comes back after losing its connection.</summary>
        public bool StepsOnReconnect = true;
        public bool FollowMe = true;
        public bool Fight;
        public bool Ai;
        public List<BotMember> Members = new List<BotMember>();
    }

    /// <summary>One bot of a set: who it is and what it does of its own.</summary>
    public sealed class BotMember
    {
        public string Name = "";
        /// <summary>The character file it plays; empty for a new character of that name.</summary>
        public string PlayerFile = "";
        public string Uuid = "";
        /// <summary>A line it says first on joining, such as a server login.</summary>
        public string Login = "";
        public bool Enabled = true;
        public List<string> Steps = new List<string>();
    }
}
