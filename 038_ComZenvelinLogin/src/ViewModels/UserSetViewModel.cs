using Com.Zenvelin.Login.Dictionaries;
using Com.Zenvelin.Login.WebInteraction;
using Com.Zenvelin.NamedPipe;

namespace Com.Zenvelin.Login.ViewModels
{
    /// <summary>
    /// 编辑姓名：服务端修改成功后更新当前用户并发给各客户端
    /// </summary>
    public class UserSetViewModel : NotifyObject
    {
        private string name = GlobalProperty.Instance.CurUser.HasName ? GlobalProperty.Instance.CurUser.Name : "";

        public string Name { get => name; set => Update(ref name, value); }

        public void EditUser()
        {
            var newName = Name?.Trim();
            if (string.IsNullOrWhiteSpace(newName))
            {
                return;
            }
            AuthInterfaces.Main.EditName(newName).ContinueWith(t =>
            {
                if (t.Result.Success)
                {
                    var user = GlobalProperty.Instance.CurUser;
                    user.Name = newName;
                    user.HasName = true;
                    PipeInterfaces.Instances().SendUserInfo(user.StrMsg());
                }
                else
                {
                    Log.Info("EditUser 失败：" + t.Result.Message);
                }
            });
        }
    }
}
