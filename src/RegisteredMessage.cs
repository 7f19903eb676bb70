using UnityEngine;
using UnityEngine.Networking;

/*
	재전송을 위해서 버퍼에 전송할 메시지를 저장하기 위한 클래스
*/
public class RegisteredMessage {
	/// <summary>
	/// msgNo is what RecieveConfirm matches; id is the network message type.
	/// </summary>
	public int msgNo;
	public short id;
	public MessageBase message;

	public RegisteredMessage(int _msgNo, short _msgID, MessageBase _message) {
		msgNo = _msgNo;
		id = _msgID;
		message = _message;
	}
}
