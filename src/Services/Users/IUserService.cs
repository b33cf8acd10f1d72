/*
 * Loaded user infos, current user and currency; LoadUserInfos takes the primary value.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Act.WebAPI.Contracts;

namespace Act.Outlook.API.Services.Users
{
    public interface IUserService
    {
        List<UserInfo> UserInfos { get; }
        UserInfo CurrentUserInfo { get; }
        Currency CurrentCurrency { get; }
        Task<bool> LoadUserInfos(string primary);
    }
}
