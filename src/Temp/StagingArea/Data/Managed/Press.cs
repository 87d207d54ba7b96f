public class PRESS
{
	//●     @brief		멤버변수 기본값 초기화
	public bool	click = false;
	
	public bool	press = false;
};
