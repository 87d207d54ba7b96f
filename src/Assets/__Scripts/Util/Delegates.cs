// callbacks shared between the game's classes
public delegate void DeleFunc(Request req);
/// <summary>
/// Takes no arguments; MsgBox calls YesFunc and NoFunc through this type after closing.
/// </summary>
public delegate void MsgBoxFunc();
/// <summary>
/// Receives an int named dia.
/// </summary>
public delegate void NotEnoughBoxFunc(int dia);
public delegate void RewardGoldTypeBoxFunc();
public delegate void WorkerCallBackFunc(Worker worker);
public delegate void ProductBoxFunc(int item, Worker worker);
public delegate void PetCallBackFunc(Pet pet);
public delegate void ScrollCameraFunc();
