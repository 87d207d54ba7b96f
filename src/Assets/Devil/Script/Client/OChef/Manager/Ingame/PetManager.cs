/*
 * Keeps the in-game pets. It builds a Pet component for each entry of a server JSON array and
 * checks once a second for pets whose timed activity has ended, moving them to a reward state. It
 * also sends the play request whose reply refreshes the matching pet. Callers share one instance
 * through GetPtr, whose list stays empty until CreatePet runs.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;	// https://github.com/Bunny83/SimpleJSON

public class PetManager : MonoBehaviour {

	private static PetManager m_Ptr = null;

	public List<Pet> m_PetList = new List<Pet>();
	/// <summary>
	/// Seconds gathered since the last pet check. It is reset to zero rather than reduced by one,
	/// so any overshoot past a second is dropped.
	/// </summary>
	private float m_UpdateTime;


	void Start ()
	{

	}

	void Update () {
		this.m_UpdateTime += Time.deltaTime;
		if(this.m_UpdateTime >= 1.0f) {
			this.m_UpdateTime = 0;
			for (int i = 0 ; i < this.m_PetList.Count ; i++)
			{
				// A negative remaining time means m_FinishTime has passed. The DOING check makes
				// each pet switch only once, since it is REWARD afterwards.
				if(Extern.GetRemainderTimeFromSecond(this.m_PetList[i].m_FinishTime) < 0 && this.m_PetList[i].m_State == PetState.DOING)
				{
					this.m_PetList[i].m_State = PetState.REWARD;
					this.m_PetList[i].SetPetMotion(PetMotion.HARVEST);
				}
			}
		}
	}


	// -------------------- Get Function --------------------------------------------------------------------

	public static PetManager GetPtr()
	{
		// Returns the cached instance if there is one, else one found in the scene, else a new
		// GameObject with the component. Nothing is initialised after creating it.
		if (m_Ptr == null)
		{
			m_Ptr = FindObjectOfType(typeof(PetManager)) as PetManager;
		}
		if (m_Ptr == null)
		{
			m_Ptr = new GameObject("PetManager").AddComponent(typeof(PetManager)) as PetManager;
		}
		
		return m_Ptr;
	}


	// -------------------- Init Function -------------------------------------------------------------------

	public void CreatePet(JSONNode node)
	{
		for (int i = 0; i < node.Count ; i++)
		{

			GameObject obj = new GameObject("Pet");
			Pet pet = obj.AddComponent(typeof(Pet)) as Pet;
			pet.InitPet(obj, node[i]);
			
			// The pet goes into the shared instance's list, which the per-second check and the
			// reply handler read.
			PetManager.GetPtr().m_PetList.Add(pet);
		}
	}

	// -------------------- Send Request --------------------------------------------------------------------

	public void SendPetPlayPacket(int pet_id, int seconds)
	{
		Request req = new GameObject("Request").AddComponent("Request") as Request;
		req.JsonInsertString(Network.GetPtr().GetSessionKey(), "session_key");
		req.JsonInsertInt(pet_id, "pet_id");
		req.JsonInsertInt(seconds, "seconds");
		req.JsonAsk(Network.CMD.PET_PLAY, false);
		req.RecvFun = this.RecvPetPlayPacket;
		
		// The quest is checked with the played seconds as soon as the request is sent, before any
		// reply arrives.
		QuestManager.GetPtr().CheckMainQuest(MAIN_QUEST_TYPE.ENJOY_PAT, 11014, seconds);
	}


	// -------------------- Response Request ----------------------------------------------------------------

	void RecvPetPlayPacket(Request req)
	{
		JSONNode json = req.GetRecvBuf();
		int result = json["result"].AsInt;
		// Result 0 means success. Any other code goes to NetError and no pet changes.
		switch (result)
		{
		case 0:
		{
			JSONNode nodePet = json["output"]["pet"];
			int pet_id = json["output"]["pet"]["pet_id"].AsInt;
			for (int i = 0; i < PetManager.GetPtr().m_PetList.Count ; i++)
			{
				Pet pet = PetManager.GetPtr().m_PetList[i];
				// Only the first pet with a matching ID is updated. With no match the reply has no
				// effect.
				if(pet.m_ID == pet_id)
				{
					pet.UpdatePet(nodePet);
					break;
				}
			}
			break;
		}
		default:
		{
			Network.GetPtr().NetError(result);
			break;
		}
		}
	}

}
