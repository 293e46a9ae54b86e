using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace RG.WPF.Chinese.Model
{
    /// <summary>
    /// 汉字卡片共用的朗读播放器与播放列表
    /// </summary>
    public static class HanziManager
    {
        private static MediaPlayer mediaPlayer;

        /// <summary>
        /// 是否在PPT插件中运行（词组同步查询）
        /// </summary>
        public static bool IsPPT { get; set; }

        /// <summary>
        /// 播放列表中剩下的音频在上一个播放完后依次播放
        /// </summary>
        public static Queue<string> PlayList { get; } = new Queue<string>();

        public static MediaPlayer MediaPlayer
        {
            get { return mediaPlayer; }
            set
            {
                mediaPlayer = value;
                if (mediaPlayer != null)
                {
                    mediaPlayer.MediaEnded += MediaPlayer_MediaEnded;
                }
            }
        }

        private static void MediaPlayer_MediaEnded(object sender, EventArgs e)
        {
            if (PlayList.Count > 0)
            {
                mediaPlayer.Open(new Uri(PlayList.Dequeue()));
                mediaPlayer.Play();
            }
        }
    }
}
