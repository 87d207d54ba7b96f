/*
 * Drives a login and sign-up popup. InitLogin builds it from a prefab, finds the Login and Sign
 * panels under the background, wires the buttons and fills the login fields from credentials saved
 * in Extern.m_Config. ShowLoginUI switches the active panel: 0 for sign-up, 1 for login. Login and
 * Sign require every field to be 6 to 12 characters, remember the entered name and password, and
 * send them through TitleManager's SendSessionPacket with m_type 1 or 0. A separate new-user
 * request path and the WechatBtn handler send their own requests.
 */
using UnityEngine;

public class LoginBox : MonoBehaviour
{
	
    private GameObject m_BoxObj = null;
    private GameObject m_BoxBgObj = null;
    private GameObject m_Login = null;
    private GameObject m_Sign = null;
    private UIInput m_UIInputUserName = null;
    private UIInput m_UIInputPassward = null;

    private UIInput m_UIInputUserName2 = null;
    private UIInput m_UIInputPassward2 = null;
    private UIInput m_UIInputCheckPassward = null;

    /// <summary>
    /// Saved as the GUID in config when the new-user reply succeeds.
    /// </summary>
    private string m_NewGuid;

    /// <summary>
    /// The request type passed to SendSessionPacket: Login sets 1 and Sign sets 0.
    /// </summary>
    private int m_type = 1;
    /// <summary>
    /// These start as the saved config values and are overwritten by each Login or Sign attempt, so
    /// returning to the login panel shows the last entered values.
    /// </summary>
    private string m_userName = string.Empty;
    private string m_password = string.Empty;

    void Start()
    {
    }

    void Update()
    {
    }

    //	외부 함수 호출
    public void InitLogin()
    {
        GameObject goRoot = GameObject.Find("UI Root");
        m_BoxObj = Instantiate(Resources.Load("Devil/Prefabs/Profile/LoginBox")) as GameObject;
        m_BoxObj.transform.parent = goRoot.transform;
        m_BoxObj.transform.localScale = new Vector3(1, 1, 1);

        m_BoxBgObj = GameObject.Find("LoginBoxBg");
        m_Login = m_BoxBgObj.transform.Find("Login").gameObject;
        m_Sign = m_BoxBgObj.transform.Find("Sign").gameObject;
        Extern.AppearBox(m_BoxBgObj);

        LocalizationImg();
        InitButton();
        InitLabel();

        m_userName = Extern.m_Config.m_username;
        m_password = Extern.m_Config.m_password;

        m_UIInputUserName = (m_BoxBgObj.transform.Find("Login/InputUsernameBg")).GetComponent<UIInput>();
        // A limit of 12 matches the upper bound that CheckString enforces.
        m_UIInputUserName.characterLimit = 12;
        m_UIInputPassward = (m_BoxBgObj.transform.Find("Login/InputPasswardBg")).GetComponent<UIInput>();
        m_UIInputPassward.characterLimit = 12;
        // Needs both login inputs, so it only runs after they have been looked up.
        ShowLoginInputText();

        m_UIInputUserName2 = (m_BoxBgObj.transform.Find("Sign/InputUsernameBg")).GetComponent<UIInput>();
        m_UIInputUserName2.characterLimit = 12;
        m_UIInputPassward2 = (m_BoxBgObj.transform.Find("Sign/InputPasswardBg")).GetComponent<UIInput>();
        m_UIInputPassward2.characterLimit = 12;

        m_UIInputCheckPassward = (m_BoxBgObj.transform.Find("Sign/InputPasswardAgainBg")).GetComponent<UIInput>();
        m_UIInputCheckPassward.characterLimit = 12;

    }

    void ShowLoginInputText()
    {
        // A non-empty saved value goes into the input. An empty one leaves the value alone and
        // puts a hint into the label instead.
        if (!m_userName.Equals(string.Empty)) m_UIInputUserName.value = m_userName;
        else m_UIInputUserName.label.text = "账号6-12位";

        if (!m_password.Equals(string.Empty)) m_UIInputPassward.value = m_password;
        else m_UIInputPassward.label.text = "密码6-12位";
    }

    void LocalizationImg() //语言选择
    {
        UISprite[] spList = m_BoxObj.GetComponentsInChildren<UISprite>();
        foreach (UISprite sp in spList)
        {
            if (sp.name.Equals("BoxTitle"))
            {
                sp.spriteName = "box_profile_" + Extern.GetLanguage();
            }
        }
    }

    void onChangeInput() //控制输入框只输入字母和数字
    {
        // Reads the label text, keeps ASCII digits (48–57) and letters (65–90, 97–122) plus
        // characters above 255 that are not Unicode symbols, and writes the result back as the
        // input value; "ab_1!" becomes "ab1".
        string str = m_UIInputUserName.label.text;
        string tempStr = string.Empty;

        foreach (char c in str)
        {
            if (char.IsSymbol(c)) continue;
            else if (c >= 0 && c <= 47) continue;
            else if (c >= 58 && c <= 64) continue;
            else if (c >= 91 && c <= 96) continue;
            else if (c >= 123 && c <= 255) continue;
            else tempStr += c;

        }

        m_UIInputUserName.value = tempStr;
    }

    void InitButton()
    {
        UIButton[] buttonList = m_BoxObj.GetComponentsInChildren<UIButton>();
        foreach (UIButton button in buttonList)
        {
            if (button.name.Equals("LoginBtn"))
            {
                EventDelegate ed = new EventDelegate(Login);
                EventDelegate.Add(button.onClick, ed);
            }
            if (button.name.Equals("SignBtn"))
            {
                EventDelegate ed = new EventDelegate(ShowSignUI);
                EventDelegate.Add(button.onClick, ed);
            }
            if (button.name.Equals("WechatBtn"))
            {
                Debug.LogError("WechatBtn");
                EventDelegate ed = new EventDelegate(WeChatLogin);
                EventDelegate.Add(button.onClick, ed);
            }
        }

        // The Sign panel's buttons are looked up under m_Sign and wired through UIEventListener,
        // which replaces any onClick handler already set; CloseBtn returns to the login panel.
        UIEventListener.Get(m_Sign.transform.Find("okBtn").gameObject).onClick = (GameObject x) => { Sign(); };
        UIEventListener.Get(m_Sign.transform.Find("CloseBtn").gameObject).onClick = (GameObject x) => { ShowLoginUI(1); };
    }

    void InitLabel()
    {
        UILabel[] lbList = m_BoxObj.GetComponentsInChildren<UILabel>();
        foreach (UILabel lb in lbList)
        {
            if (lb.name.Equals("WelcomLabel")) lb.text = Extern.GetMsg("WELCOME");
        }
    }

    public void ShowLoginUI(int type)
    {
        // Type 0 shows sign-up and resets its three labels to hints. Type 1 shows login and
        // refills its fields. Any other value changes nothing.
        if (type == 0)
        {
            m_Login.SetActive(false);
            m_Sign.SetActive(true);

            m_UIInputUserName2.label.text = "账号6-12位";
            m_UIInputPassward2.label.text = "密码6-12位";
            m_UIInputCheckPassward.label.text = "请确认密码";
        }
        else if (type == 1)
        {
            m_Login.SetActive(true);
            m_Sign.SetActive(false);

            ShowLoginInputText();
        }
    }

    public void DeleteLogin()
    {
        Destroy(m_BoxObj);
        Destroy(gameObject);
    }

    void CreateAccount()
    {
        // Returns without sending if the label still reads "Click Here!" or holds fewer than 2
        // characters, e.g. "a".
        if (m_UIInputUserName.label.text.Equals("Click Here!"))
            return;

        if (m_UIInputUserName.label.text.Length < 2)
        {
            return;
        }

        SendNewUserPacket(m_UIInputUserName.label.text);
    }

    void Login()
    {
        Debug.LogError(m_UIInputUserName.value.Length);

        // Both values must pass CheckString; otherwise an OkBox is shown and nothing is sent.
        if (!CheckString(m_UIInputUserName.value) || !CheckString(m_UIInputPassward.value))
        {
            Extern.OkBox("账号或密码不合法");
            return;
        }

        m_type = 1;
        m_userName = m_UIInputUserName.label.text;
        m_password = m_UIInputPassward.value;
        TitleManager.GetPtr().SendSessionPacket(m_type, m_userName, m_password, string.Empty);
    }

    void ShowSignUI()
    {
        ShowLoginUI(0);
    }

    void Sign()
    {
        Debug.LogError(m_UIInputUserName.value.Length);

        // All three sign-up fields must be 6 to 12 characters before the passwords are compared,
        // so the mismatch message only appears for entries of valid length.
        if (!CheckString(m_UIInputUserName2.value) || !CheckString(m_UIInputPassward2.value) || !CheckString(m_UIInputCheckPassward.value))
        {
            Extern.OkBox("账号或密码不合法");
            return;
        }
        if (!m_UIInputPassward2.value.Equals(m_UIInputCheckPassward.value))
        {
            Extern.OkBox("两次密码不一致");
            return;
        }

        m_type = 0;
        m_userName = m_UIInputUserName2.label.text;
        m_password = m_UIInputPassward2.value;
        TitleManager.GetPtr().SendSessionPacket(m_type, m_userName, m_password, string.Empty);
    }

    //验证字符串是否合法
    bool CheckString(string str)
    {
        // Accepts lengths 6 to 12 inclusive: "abc12" (5) fails, "abcdef" (6) passes, and 13
        // characters fail. A null string throws here.
        if (str.Length > 12 || str.Length < 6)
        {
            return false;
        }
        return true;
    }

    string LimitLengthForString(string str, int len)
    {
        string result = string.Empty;
        int byteLen = 0;

        // Truncates to at most len bytes under Encoding.Default, and returns the string unchanged
        // if it already fits. Otherwise characters are appended one at a time until the running
        // byte count would pass len, with at most len characters tried. At one byte per character,
        // "abcdef" with len 4 gives "abcd". At two bytes per character, three characters with len
        // 5 give the first two (2, 4, then 6 > 5 stops).
        if (len < System.Text.Encoding.Default.GetBytes(str).Length)
        {
            for (int i = 0; i < len; i++)
            {
                string tempStr = str.Substring(i, 1);
                byteLen += System.Text.Encoding.Default.GetBytes(tempStr).Length;
                if (byteLen > len)
                    break;
                result += tempStr;
            }
        } 
        else
        {
            result = str;
        }
        return result;
    }

    void SendNewUserPacket(string name)
    {
        // Builds a new GameObject carrying a Request, sends the session key and name, and routes
        // the reply to RecvNewUserPacket.
        Request req = (new GameObject("Request")).AddComponent<Request>();

        req.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
        req.JsonInsertString(name, "name");
        req.JsonAsk(Network.CMD.ACCOUNT_NEW_USER, false);

        req.RecvFun = RecvNewUserPacket;
    }

    void RecvNewUserPacket(Request req)
    {
        SimpleJSON.JSONNode res = req.GetRecvBuf();

        int result = res["result"].AsInt;
        switch (result)
        {
            // Results 0 and 2001 are both taken as success: m_NewGuid is saved to config and the
            // WorldMap scene is loaded. Any other result goes to NetError.
            case 0:
            case 2001:
                Extern.m_Config.SetGUID(m_NewGuid);
                Application.LoadLevel("WorldMap");
                break;
            default:
                Network.GetPtr().NetError(result);
                break;
        }
    }

    void WeChatLogin()
    {
        Debug.Log("点击微信登录");
        // Hands the request to TTAdHolder's instance; nothing here waits for an answer.
        TTAdHolder.Instance.SendWeChatLoginRequst();
    }
}
