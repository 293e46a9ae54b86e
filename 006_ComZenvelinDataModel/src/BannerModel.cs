/*
 * Holds three integer values, each exposed as a public read/write property over a private field,
 * with no checks, so any int, including negative ones, is stored as given.
 */
namespace Com.Zenvelin.DataModel
{
using Newtonsoft.Json;

    public class BannerModel
    {
        private int score;
        private int allowCall;
        private int surveyCompleted;

		/// <summary>
		/// 从问卷调查返回的，问卷json不是严格的json格式，所以这里把类型改为int
		/// </summary>
        public int SurveyCompleted
        {
            get { return surveyCompleted; }
            set { surveyCompleted = value; }
        }

        /// <summary>
        /// No range is enforced here; callers decide which values are meaningful.
        /// </summary>
        public int AllowCall
        {
            get { return allowCall; }
            set { allowCall = value; }
        }

        public int Score
        {
            get { return score; }
            set { score = value; }
        }

    }
}
