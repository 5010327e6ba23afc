/*
 * Serializable user record with integer user and dt ids, plus a string name, face URL, lcqx and
 * validity times that stay as unparsed strings.
 */
using System;

namespace Model
{
    [Serializable]
    public class UserMessageAPI
    {
        public int user_id { get; set; }

        public string true_name { get; set; }

        public string face_url { get; set; }

        public int dt_id { get; set; }

        public string yxq_end { get; set; }

        public string lcqx { get; set; }

        public string start_time { get; set; }

        public string end_time { get; set; }
    }
}
