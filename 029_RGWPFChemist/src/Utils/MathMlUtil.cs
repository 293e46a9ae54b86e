/*
 * Converts a MathML tree into an RLine. Text runs become RText, msub, msup and msubsup put RSub or
 * RSup after a base RText, and mover, munder and munderover whose operator maps to an arrow become
 * an RHasLine whose top and bottom lines sit one level deeper. ParseLine and ParseMRowToRTag
 * recurse through the tree, and ParseXmlText decides whether text joins the line's last tag or
 * starts a new one. Malformed nodes are logged with the id given to Convert and then skipped.
 */
using RG.WPF.Chemist.Enums;
using RG.WPF.Chemist.Models;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.Serialization;

namespace RG.WPF.Chemist.Utils
{
    /// <summary>
    /// 将 Math Tag 转换
    /// </summary>
    public static class MathMlUtil
    {
        /// <summary>
        /// Maps each math root being converted to its caller's id so LogError can prefix messages;
        /// Convert adds and removes entries under _lock.
        /// </summary>
        private static readonly Dictionary<XmlNode, int> Ids = new Dictionary<XmlNode, int>();
        private static readonly object _lock = new object();
        

        /// <summary>
        /// Needs a math root with exactly one child, an mrow; anything else is logged and gives
        /// null. The id is registered before validation so that this error can also carry it.
        /// </summary>
        public static RLine Convert(XmlNode root, int id)
        {
            lock (_lock)
            {
                // The indexer is used rather than Add, so converting the same root again
                // overwrites its id instead of throwing.
                Ids[root] = id;
            }
            var line = new RLine(0);
            if (IsUnvalid(root, line, "math", 1, "mrow"))
            {
                lock (_lock)
                {
                    Ids.Remove(root);
                }
                return null;
            }

            // 第一层节点的 firstchild 开始
            ParseLine(root.FirstChild, line);
            lock (_lock)
            {
                Ids.Remove(root);
            }
            return line;
        }

        private static void ParseLine(XmlNode node, RLine line)
        {
            // Used for the root mrow and for an arrow's top or bottom content. Other tags are only
            // logged at debug level and dropped, e.g. an mrow sitting directly here.
            if (node == null || line == null) return;

            foreach (XmlNode cNode in node.ChildNodes)
            {
                switch (cNode.Name)
                {
                    case "mi":
                    case "mn":
                    case "mtext":
                    case "#text":
                    case "mo":
                        // mustChange is false, so neighbouring text nodes join the same RText
                        // unless AppendText splits them at '+'; e.g. mi "H" then mn "2" gives one
                        // RText "H2".
                        ParseXmlText<RText>(cNode, line, false);
                        break;
                    case "msup":
                        ParseXmlToSup(cNode, line);
                        break;
                    case "msub":
                        ParseXmlToSub(cNode, line);
                        break;
                    case "msubsup":
                        ParseXmlToSubSup(cNode, line);
                        break;
                    case "mover":
                        ParseXmlToOver(cNode, line);
                        break;
                    case "munderover":
                        ParseXmlToUnderOver(cNode, line);
                        break;
                    case "munder":
                        ParseXmlToUnder(cNode, line);
                        break;
                    default:
                        Com.Zenvelin.Utils.LogUtil.Log.Debug("ParseLine " + cNode.Name);
                        break;
                }
            }


        }

        private static void ParseXmlToRText(XmlNode node, RLine line)
        {
            ParseXmlText<RText>(node, line, false);
        }


        /// <summary>
        /// 工作流程
        /// </summary>
        /// <param name="node">节点</param>
        /// <param name="line">应放置到的行</param>
        /// <param name="mustChange">如果<typeparamref name="T"/> 与 <paramref name="line"/> 的最后一位<see cref="RLine.Last"/> 不符, 必须必须添加进本行</param>
        private static void ParseXmlText<T>(XmlNode node, RLine line, bool mustChange = true) where T : RTextTag, new()
        {
            // If mustChange is true, a fresh T is always added, which gives each script part its
            // own RSub or RSup. If it is false, the last entry is reused when it is already a T; a
            // null there also starts a new tag.
            if (node == null || line == null) return;

            // 如果必须改变 或者 最后一个不是预期 , 则创建节点
            if (mustChange)
            {
                line.Add(new T());
            }
            else
            {
                if (line[-1] == null || !(line[-1] is T))
                    line.Add(new T());
            }

            // 如果还是 mrow 类型则进入 mrow 解析函数
            if (node.Name == "mrow")
            {
                // An mrow is flattened into the current line, its children handled one by one.
                ParseMRowToRTag(node, line);
            }
            else
            {
                AppendText(node, line);
            }
        }

        /// <summary>
        /// 从 node 属性向 tag 中添加文字
        /// </summary>
        private static void AppendText(XmlNode node, RLine line)
        {
            // Only the last tag of the line is written to, and if it isn't an RTextTag the text is
            // lost. Full-width brackets become ASCII.
            var tag = (line[-1] as RTextTag);
            if (tag != null)
            {
                var text = node.InnerText.Clone() as string;

                text = text.Replace("（", "(");
                text = text.Replace("）", ")");
                if(tag is RText rText)
                {
                    var last = rText.ToText();
                    // In an RText a '+' never shares a run: a '+' after text, or any text after a
                    // '+', starts a new RText and retries. E.g. "H2", "+", "O2" give three RTexts,
                    // and each retry lands on an empty RText, so it appends and stops.
                    if ((text == "+" && !string.IsNullOrEmpty(last)) || last == "+")
                    {
                        line.Add(new RText());
                        AppendText(node, line);
                    }
                    else
                        tag.AppendText(text);
                }
                else
                    tag.AppendText(text);
            }
        }

        /// <summary>
        /// 将一个 mrow 节点解析为 RTag 并放置到指定位置
        /// </summary>
        private static void ParseMRowToRTag(XmlNode node, RLine line)
        {
            if (IsUnvalid(node, line, "mrow")) return;

            // hasTag is true only right after a script or arrow child. The next text then starts a
            // new RText through ParseXmlText instead of being appended to the RSub, RSup or
            // RHasLine now last. Otherwise the text goes onto the current last tag, so the first
            // text of an mrow used as a script lands in the RSub or RSup just created.
            var hasTag = false; //判断是否已经添加过内容
            foreach (XmlNode cNode in node.ChildNodes) // 遍历子节点
            {
                switch (cNode.Name)
                {
                    case "mi":
                    case "mn":
                    case "mo":
                    case "mtext":
                        if (hasTag)
                            ParseXmlText<RText>(cNode, line);
                        else
                            AppendText(cNode, line);
                        break;
                    case "msub":
                        ParseXmlToSub(cNode, line);
                        hasTag = true;
                        continue;
                    case "msup":
                        ParseXmlToSup(cNode, line);
                        hasTag = true;
                        continue;
                    case "msubsup":
                        ParseXmlToSubSup(cNode, line);
                        hasTag = true;
                        continue;
                    case "mover":
                        ParseXmlToOver(cNode, line);
                        hasTag = true;
                        continue;
                    case "munder":
                        ParseXmlToUnder(cNode, line);
                        hasTag = true;
                        continue;
                    case "munderover":
                        ParseXmlToUnderOver(cNode, line);
                        hasTag = true;
                        continue;
                    default:
                        // Unknown children are logged with the math id and skipped, and hasTag is
                        // then cleared.
                        LogError(node, "ParseMRowToRTag 不能识别的标签 " + cNode.Name);
                        break;
                }

                // Reached only after text and unknown children, because the script and arrow cases
                // continue past it.
                hasTag = false;
            }
        }

        private static void ParseXmlToSub(XmlNode node, RLine line)
        {
            ParseXmlToSuperior(node, line, false, "msub");
        }

        private static void ParseXmlToSup(XmlNode node, RLine line)
        {
            ParseXmlToSuperior(node, line, true, "msup");
        }

        /// <summary>
        /// 解析 XMl 的上下标节点
        /// </summary>
        /// <param name="node"></param>
        private static void ParseXmlToSuperior(XmlNode node, RLine line, bool isSup, string tagName)
        {
            // Needs exactly two children, base then script. The base joins or starts an RText, and
            // the script always gets a new RSup or RSub; e.g. msub of mi "Fe" and mn "3" gives
            // RText "Fe" then RSub "3".
            if (IsUnvalid(node, line, tagName, 2)) return;

            ParseXmlText<RText>(node.FirstChild, line, false);
            if (isSup)
            {
                ParseXmlText<RSup>(node.LastChild, line);
            }
            else
            {
                ParseXmlText<RSub>(node.LastChild, line);
            }
        }

        private static void ParseXmlToSubSup(XmlNode node, RLine line)
        {
            // Three children in the order base, subscript, superscript, and the RSub is added
            // before the RSup; e.g. base "O", sub "4", sup "2-" gives RText, RSub "4", RSup "2-".
            if (IsUnvalid(node, line, "msubsup", 3)) return;

            ParseXmlText<RText>(node.FirstChild, line, false);
            ParseXmlText<RSub>(node.ChildNodes[1], line);
            ParseXmlText<RSup>(node.LastChild, line);
        }

        private static void ParseXmlToOver(XmlNode node, RLine line)
        {
            // Needs two children, the first an mo; its text must map to an ArrowType, and the
            // second child fills the new RHasLine's TopLine. An unmapped operator adds nothing.
            if (IsUnvalid(node, line, "mover", 2, "mo")) return;

            if (ConvertTextToArrowType(node.FirstChild.InnerText, out ArrowType type))
            {
                var hasLine = new RHasLine(type, line.Level + 1);
                line.Add(hasLine);

                ParseLine(node.LastChild, hasLine.TopLine);
            }
        }

        private static void ParseXmlToUnder(XmlNode node, RLine line)
        {
            if (IsUnvalid(node, line, "munder", 2)) return;

            // 正常情况
            if (node.LastChild.Name == "mo")
            {
                if (ConvertTextToArrowType(node.LastChild.InnerText, out ArrowType type))
                {
                    var hasLine = new RHasLine(type, line.Level + 1);
                    line.Add(hasLine);

                    ParseLine(node.FirstChild, hasLine.BtmLine);
                }
            }
            // 不正常情况 如 ( \overset{\Delta}{\underset{\rightarrow}{光照}} )
            else if (node.FirstChild.Name == "mrow")
            {
                // Nested form: an mrow holding only an mover is parsed first, creating the
                // RHasLine and its top content. The munder's last child then fills that RHasLine's
                // BtmLine.
                var mrow = node.FirstChild;
                if (mrow.ChildNodes.Count == 1 && mrow.FirstChild.Name == "mover")
                {
                    ParseXmlToOver(mrow.FirstChild, line);

                    // Picks up the entry ParseXmlToOver just appended; if nothing was appended,
                    // the under part is skipped.
                    var hasLine = line[-1] as RHasLine;
                    if (hasLine != null)
                    {
                        ParseLine(node.LastChild, hasLine.BtmLine);
                    }
                }
                else
                {
                    if (mrow.ChildNodes.Count != 1)
                        LogError(node, $"ParseXmlToUnder 格式存在问题 FirstChild = mrow, {mrow.ChildNodes.Count} != 1");
                    else
                        LogError(node, $"ParseXmlToUnder 格式存在问题 FirstChild = mrow, {mrow.FirstChild.Name} != mover");
                }
            }
            else
                LogError(node, $"ParseXmlToUnder 格式存在问题 {node.FirstChild} {node.LastChild}");
        }

        private static void ParseXmlToUnderOver(XmlNode node, RLine line)
        {
            // Three children: the arrow mo, then the under content into BtmLine, then the over
            // content into TopLine.
            if (IsUnvalid(node, line, "munderover", 3, "mo")) return;

            if (ConvertTextToArrowType(node.FirstChild.InnerText, out ArrowType type))
            {
                var hasLine = new RHasLine(type, line.Level + 1);
                line.Add(hasLine);

                ParseLine(node.ChildNodes[1], hasLine.BtmLine);
                ParseLine(node.LastChild, hasLine.TopLine);
            }
        }

        private static bool ConvertTextToArrowType(string text, out ArrowType type)
        {
            // → gives RightArrow, ← gives LeftArrow, = gives Equal, and ↔, ⇔ and ⇌ all give
            // DoubleEqual. Any other text, empty included, is logged and returns false with type
            // None.
            type = ArrowType.None;

            switch (text)
            {
                case "→":
                    type = ArrowType.RightArrow;
                    break;
                case "↔":
                case "⇔":
                case "⇌":
                    type = ArrowType.DoubleEqual;
                    break;
                case "=":
                    type = ArrowType.Equal;
                    break;
                case "←":
                    type = ArrowType.LeftArrow;
                    break;
            }

            if (type == ArrowType.None)
            {
                Com.Zenvelin.Utils.LogUtil.Log.Error($"{text} 不能转换成有效的 ArrowType");
                return false;
            }
            return true;
        }

        #region 错误检查

        /// <summary>
        /// 当前行是否是无效行, 团队合作期间做垂直方向错误检查用
        /// </summary>
        /// <param name="tagName">node的name</param>
        /// <param name="childCount">node的子节点数</param>
        /// <param name="childTagName">node子节点第一层的name</param>
        private static bool IsUnvalid(XmlNode node, RLine line, string tagName = null, int? childCount = null, string childTagName = null, [CallerMemberName]string methodName = null)
        {
            // The checks run in order: null node, null line, name, child count, first child's
            // name. The first one that fails is logged with the calling method's name and returns
            // true, and a null argument skips its check.
            if (node == null)
            {
                // With a null node, LogError finds no math root, so this message has no id.
                LogError(node, $"{methodName} node is null!");
                return true;
            }

            if (line == null)
            {
                LogError(node, $"{methodName} line is null!");
                return true;
            }

            if (tagName != null && node.Name != tagName)
            {
                LogError(node, $"{methodName} {node.Name} != {tagName}");
                return true;
            }

            if (childCount != null && node.ChildNodes.Count != childCount.Value)
            {
                LogError(node, $"{methodName} {node.ChildNodes.Count} != {childCount.Value}");
                return true;
            }

            if (childTagName != null && node.FirstChild.Name != childTagName)
            {
                LogError(node, $"{methodName} {node.FirstChild.Name} != {childTagName}");
                return true;
            }

            return false;
        }

        /// <summary>
        /// 记录一条错误
        /// </summary>
        private static void LogError(XmlNode node, string msg)
        {
            while (node != null && node.Name != "math") node = node.ParentNode;

            // LogError walks up to the nearest math element; if that is a root registered by
            // Convert, its id prefixes the message, otherwise the message is logged without one.
            if (node != null && Ids.TryGetValue(node, out int id))
            {
                msg = id + " " + msg;
            }

            Com.Zenvelin.Utils.LogUtil.Log.Error(msg);
        }
        #endregion

    }
}
