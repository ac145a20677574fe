/*
 * Declares the contract for a login call and the integer message IDs for user, device and password
 * requests and their responses. Each response ID is its request ID plus 100.
 */
namespace ZenraTec
{
    /// <summary>
    /// Implementers take a login request and a new-device flag and return the logged-in data.
    /// </summary>
    public interface IUserLoginICommnManager
    {
        UserLoginedData UserLoginCommnCator(UserLoginData userloginrequest, bool NewDevice);
    }

    /// <summary>
    /// Holds only constants, so the struct is used by its IDs and never needs an instance.
    /// </summary>
    public struct MsgIDS
    {
        /// <summary>
        /// 131313 matches no other ID here, so it cannot be mistaken for a valid message.
        /// </summary>
        public const int INVALID_MSG = 131313;

        public const int USER_LOGIN_REQUEST = 1;
        /// <summary>
        /// Login request 1 gives response 101; request IDs must stay below 100, or a request such
        /// as 101 would collide with this response.
        /// </summary>
        public const int USER_LOGIN_RESPONSE = USER_LOGIN_REQUEST + 100;

        public const int USER_LOGOUT_REQUEST = 2;
        public const int USER_LOGOUT_RESPONSE = USER_LOGOUT_REQUEST + 100;

        public const int ADD_DEVICE_REQUEST = 3;
        public const int ADD_DEVICE_RESPONSE = ADD_DEVICE_REQUEST + 100;

        public const int REMOVE_DEVICE_REQUEST = 4;
        public const int REMOVE_DEVICE_RESPONSE = REMOVE_DEVICE_REQUEST + 100;

        public const int REMOVE_ALL_REQUEST = 5;
        public const int REMOVE_ALL_RESPONSE = REMOVE_ALL_REQUEST + 100;

        public const int CHANGE_PASSWORD_REQUEST = 6;
        public const int CHANGE_PASSWORD_RESPONSE = CHANGE_PASSWORD_REQUEST + 100;

        public const int ADD_NEW_USER_REQUEST = 7;
        public const int ADD_NEW_USER_RESPONSE = ADD_NEW_USER_REQUEST + 100;

        public const int REMOVE_USER_REQUEST = 8;
        public const int REMOVE_USER_RESPONSE = REMOVE_USER_REQUEST + 100;

        public const int DEVICEID_REQUEST = 9;
        public const int DEVICEID_RESPONSE = DEVICEID_REQUEST + 100;

        public const int USER_DEVICE_BIND_REQUEST = 10;
        public const int USER_DEVICE_BIND_RESPONSE = USER_DEVICE_BIND_REQUEST + 100;

        public const int FORGET_PASSWORD_FORM_SUBMIT_REQUEST = 11;
        public const int FORGET_PASSWORD_FORM_SUBMIT_RESPONSE = FORGET_PASSWORD_FORM_SUBMIT_REQUEST + 100;

        public const int FORGET_PASSWORD_FORM_RETRIEVE_REQUEST = 12;
        public const int FORGET_PASSWORD_FORM_RETRIEVE_RESPONSE = FORGET_PASSWORD_FORM_RETRIEVE_REQUEST + 100;

        public const int SEARCH_FORGET_PASSWORD_FORM_FILLEDUP_REQUEST = 13;
        public const int SEARCH_FORGET_PASSWORD_FORM_FILLEDUP_RESPONSE = SEARCH_FORGET_PASSWORD_FORM_FILLEDUP_REQUEST + 100;

        public const int FOR_PLUGGEDIN_DEVICES_REQUEST = 14;
        public const int FOR_PLUGGEDIN_DEVICES_RESPONSE = FOR_PLUGGEDIN_DEVICES_REQUEST + 100;

        /// <summary>
        /// The highest request, 15, maps to response 115.
        /// </summary>
        public const int RESET_PASSWORD_REQUEST = 15;
        public const int RESET_PASSWORD_RESPONSE = RESET_PASSWORD_REQUEST + 100;




        /// <summary>
        /// Has no response pair and sits inside the request range, so a future request numbered 55
        /// would share its value.
        /// </summary>
        public const int MAXIMUM_DEVICE_REACHED_EVALUATION = 55;


    }
}
