/*
 * Models one Chinese character for the character table: the character itself, its stroke names in
 * order, one median polyline per stroke, its radical and its readings. SelectedPinyin belongs to a
 * card, not to the character, so SQLiteIgnore keeps it out of BLLBase writes and All.
 */
using System.Collections.Generic;

namespace Com.Zenvelin.SQLite.Model
{
    /// <summary>
    /// Medians[i] holds the points of stroke i, one x,y pair per row of the array, matching
    /// Strokes[i]. Pinyins holds one entry per reading.
    /// </summary>
    public class CharacterInfo : ModelBase
    {
        /// <summary>
        /// 汉字
        /// </summary>
        public string Character { get; set; }

        /// <summary>
        /// 笔划 存字符笔顺：[“横”，“竖”，“竖”，“横”，“横折”， “横”]
        /// </summary>
        public List<string> Strokes { get; set; }

        /// <summary>
        /// 中心线 存double数组的list,每一个笔顺的骨架 52[[[134, 425], [196, 421], [258, 419], [321, 417], [353, 417], [420, 418], [456, 425], [516, 437]], [[65, 477], [137, 470], [200, 464], [261, 461], [323, 460], [360, 455], [383, 461], [431, 452], [488, 446], [581, 436]], [[273, 461], [254, 538], [253, 605], [254, 663], [252, 720], [241, 781], [237, 845], [235, 901]], [[257, 679], [320, 677], [363, 675], [407, 670], [441, 662], [510, 647], [593, 640], [653, 630]], [[353, 417], [331, 490], [300, 563], [283, 644], [279, 718], [274, 764], [253, 796], [216, 834]], [[799, 836], [788, 773], [757, 707], [717, 636], [683, 584], [641, 566], [613, 527], [553, 505], [514, 490], [424, 477], [375, 477], [285, 464], [204, 487], [150, 498], [107, 516]]]
        /// </summary>
        public List<double[,]> Medians { get; set; }

        /// <summary>
        /// 部分（偏）  竹宀欠
        /// </summary>
        public string Radical { get; set; }

        /// <summary>
        /// 拼音
        /// </summary>
        public List<PinyinInfo> Pinyins { get; set; }

        /// <summary>
        /// 卡片上选中的拼音，随卡片保存，不在字库里
        /// </summary>
        [SQLiteIgnore]
        public string SelectedPinyin { get; set; }
    }

    /// <summary>
    /// 拼音
    /// </summary>
    public class PinyinInfo
    {
        /// <summary>
        /// 带音调的拼音
        /// </summary>
        public string Pinyin { get; set; }

        /// <summary>
        /// 第二种读音
        /// </summary>
        public string Phoneme { get; set; }

        /// <summary>
        /// The text form is the toned pinyin alone, without Phoneme, and is null when Pinyin is
        /// unset.
        /// </summary>
        public override string ToString()
        {
            return Pinyin;
        }
    }
}
