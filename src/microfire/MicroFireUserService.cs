using aldetor.savegame;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace aldetor.microfire
{
	/// <summary>
	/// Singleton that keeps the backend credentials and session and persists the credentials
	/// through SaveGameManager. Only one login sequence runs at a time, and none runs while a
	/// conflict is pending.
	/// </summary>
	public class MicroFireUserService : ISaveGameDataManager {
		
		//=========================================================================================
		//====================================== INSTANCING =======================================
		//=========================================================================================
		
		private static MicroFireUserService instance;
		
		/// <summary>
		/// The singleton instance of class MicroFireUserService.
		/// </summary>
		/// <value>The singleton instance.</value>
		public static MicroFireUserService Instance{
			get{ 
				if(instance == null){
					// The constructor reads the save game, so the first access already needs
					// SaveGameManager.Instance.
					instance = new MicroFireUserService();
				}
				return instance; 
			}
		}
		
		private MicroFireUserService(){
			restoreState (); 
		}
		
		//=========================================================================================
		//===================================== SAVEGAME ==========================================
		//=========================================================================================
		
		/// <summary>
		/// Class containing the data from savegame V1
		/// </summary>
		[System.Serializable]
		public class SaveData_v01: ISaveGameDataV2 {
			public string UserId;
			public string Password;

			public override int Version { get { return 1; } }
			
			public static SaveData_v01 Convert(object _obj){
				return aldetor.savegame.SaveGameUtil.ConvertSaveGame<SaveData_v01>(_obj, null);
			}
		}

		/// <summary>
		/// The current save game data.
		/// </summary>
		[System.Serializable]
		public class SaveData_v02: SaveGameDataV3 {
			public string UserId;
			public string Password;
			
			public override int Version { get { return 2; } }
			
			public static SaveData_v02 Convert(object _obj){
				// The v1 converter is passed in for data of the older version. v1 passes null, so
				// it is the oldest format.
				return aldetor.savegame.SaveGameUtil.ConvertSaveGame<SaveData_v02>(_obj, SaveData_v01.Convert);
			}
		}

		public static SaveData_v02 ConvertSaveGame(object _obj){
			return SaveData_v02.Convert(_obj);
		}
		
		private SaveGameDataV3 getSaveGame(){
			// Always written in the current v02 format, whatever version was read.
			return new SaveData_v02 {
				UserId = this.userId,
				Password = this.password
			};
		}
		
		/// <summary>
		/// Determines whether this instance supports refreshing its data.
		/// </summary>
		/// <returns><c>true</c> if this instance supports refreshing; otherwise, <c>false</c>.</returns>
		public bool supportsRefresh(){
			return true;
		}
		
		/// <Summary>
		/// Refreshes the data.
		/// </Summary>
		public void RefreshData(){
			restoreState ();
		}
		
		/// <summary>
		/// Saves the data.
		/// </summary>
		public void SaveData(){
			saveState ();
		}
		
		/// <summary>
		/// Overwrites both in-memory fields with the saved values. RefreshData does the same, so
		/// unsaved credentials are lost.
		/// </summary>
		private void restoreState(){
			var savegameObject = SaveGameManager.Instance.GetState (this);
			var savegame = ConvertSaveGame (savegameObject);
			
			userId = savegame.UserId;
			password = savegame.Password;
		}
		
		private void saveState(){
			SaveGameDataV3 savegame = getSaveGame ();
			SaveGameManager.Instance.StoreSaveGame (this, savegame, GameContext.Instance.Playtime);
		}
		
		//=========================================================================================
		//==================================== USER CREDENTIALS ===================================
		//=========================================================================================
		
		/// <summary>
		/// Gets a value indicating whether this instance has a user handle.
		/// </summary>
		/// <value><c>true</c> if this instance has a user handle; otherwise, <c>false</c>.</value>
		public bool HasHandle { get { return userId != null; } }
		
		/// <summary>
		/// Gets the user handle to display.
		/// </summary>
		/// <value>The user handle.</value>
		public string UserHandle {
			get{
				if(userId != null){
					// Formats the last 8 characters as XXXX-XXXX in upper case, e.g. an id ending
					// in "a1b2c3d4" gives "A1B2-C3D4". Needs at least 8 characters, or Substring
					// throws.
					return userId.Substring(userId.Length - 8,4).ToUpper() + "-" + userId.Substring(userId.Length - 4).ToUpper();
				}else{
					return "N/A";
				}
			}
		}
		
		/// <summary>
		/// Gets the user identifier.
		/// </summary>
		/// <value>The user identifier.</value>
		public string UserId { get {
				// Both null and empty ids show as "N/A".
				if(userId != null && !userId.Equals(string.Empty)){
					return userId;
				}else{
					return "N/A";
				}
			} }
		
		/// <summary>
		/// Sets the user credentials, if no user credentials are set yet.
		/// </summary>
		/// <param name="_userId">User identifier.</param>
		/// <param name="_password">Password.</param>
		public void SetCredentials(string _userId, string _password){
			// Only the first credentials are kept. Later calls are ignored, even with different
			// values.
			if (userId == null) {
				userId = _userId;
				password = _password;
				
				saveState ();
			}
		}
		
		private string userId;
		private string password;

		//=========================================================================================
		//================================= MICROFIRE AUTHENTICATION ==============================
		//=========================================================================================
		
		private bool forceFacebookLogin = false;
		
		/// <summary>
		/// Initialize the Service. This needs to be called after all dependencies for authentication have been established (e.g. Facebook, Savegame)
		/// </summary>
		public void Initialize(){
			// Nothing happens while a session exists or a conflict is open. Otherwise a Facebook
			// token wins over stored credentials, and with neither a new account is registered.
			if(this.sessionId == null && !hasConflict){
				if(FacebookManager.Instance.IsLoggedIn){
					CFLog.Log("MF_AUTH: User has valid FB Token");
					this.loginWithFacebook ();
				}else if(userId != null && password != null){
					this.loginWithCredentials ();
				}else{
					this.register ();
				}
			}
		}
		
		private void register(){
			CFLog.Log("MF_AUTH: Registering on Server");
			Dictionary<string,string> parameters = new Dictionary<string,string>();
			parameters.Add ("action", "register");
			
			MicroFireService.Instance.QueueRequest ("/v2/auth", parameters, this.onRegisterResponse);
		}
		
		private void onRegisterResponse(int _status, string _text){
			if (_status == 200) {
				RegisterResponse response = JsonUtility.FromJson<RegisterResponse> (_text);
				// If either field is missing, nothing is stored and no login follows.
				if(response.userId != null && response.password != null){
					userId = response.userId;
					password = response.password;
					// Saved before logging in, so the new account survives a failed login.
					saveState();
					if(CredentialsReceived != null){
						CredentialsReceived(userId, password);
					}
					loginWithCredentials();
				}
			}
		}
		
		private void loginWithCredentials(){
			CFLog.Log("MF_AUTH: Loging in with UserId: " + userId);
			Dictionary<string,string> parameters = new Dictionary<string,string>();
			parameters.Add ("action", "login_password");
			parameters.Add ("userId", userId);
			parameters.Add ("password", password);
			
			MicroFireService.Instance.QueueRequest ("/v2/auth", parameters, this.onLoginWithCredentialsResponse);
		}
		
		private void onLoginWithCredentialsResponse(int _status, string _text){
			if (_status == 200) {
				LoginResponse response = JsonUtility.FromJson<LoginResponse> (_text);
				setSessionId(response.sessionId);
				
				// Fills in the id only when none is known. The password is untouched and nothing
				// is saved here.
				if(userId == null){
					userId = response.userId;
				}
			}
		}

		/// <summary>
		/// Sets the force facebook login flag. When set, USERNAME and PASSWORD will be discarded and replaced by the facebook user
		/// </summary>
		public void SetForceFacebookLogin(){
			forceFacebookLogin = true;
		}
		
		private void loginWithFacebook(){
			CFLog.Log("MF_AUTH: Loging in with Facebook. UserId: " + userId);
			Dictionary<string,string> parameters = new Dictionary<string,string>();
			parameters.Add ("action", "login_facebook");
			parameters.Add ("fbToken", FacebookManager.Instance.AccessToken);
			
			MicroFireService.Instance.QueueRequest ("/v2/auth", parameters, this.onLoginWithFacebookResponse);
		}
		
		private void onLoginWithFacebookResponse(int _status, string _text){
			if(_status == 200) {
				// The force flag is used up by the first successful Facebook response.
				bool forceFacebook = forceFacebookLogin;
				forceFacebookLogin = false;
				LoginResponse response = JsonUtility.FromJson<LoginResponse> (_text);
				
				// A remote account that differs from the stored one is a conflict unless forced.
				// When forced, the Facebook session is used and the stored credentials are replaced
				// by the Facebook user.
				if (userId != null && response.userId != userId && !forceFacebook) {
					CFLog.Log ("MF_AUTH: Detected different User. local:" + userId + " remote:" + response.userId);
					//Conflict
					MicroFireSavegameService.Instance.GetSavegameMeta (delegate(Dictionary<string, string> _dictionary) {
						var serverUser = new MicroFireFacebookService.ConflictingUser(response.userId, _dictionary);
						setConflict(ConflictType.Facebook, userId, serverUser, response.sessionId);
						
						loginWithCredentials();
					});
				} else {
					if(forceFacebook){
						userId = response.userId;
						password = null;
						saveState();
					}else if(userId == null){
						userId = response.userId;
					}
					setSessionId(response.sessionId);
				}
			}
			// A 401 falls back to the stored credentials. Other non-200 codes end the attempt
			// silently.
			if(_status == 401){
				CFLog.Log("MF_AUTH: Loging in with Facebook failed!");
				loginWithCredentials();
			}
		}
		
		public event Action SessionIdReceived = null;
		public event Action<string, string> CredentialsReceived = null;
		
		/// <summary>
		/// Gets a value indicating whether this instance has a session id.
		/// </summary>
		/// <value><c>true</c> if this instance has a session id; otherwise, <c>false</c>.</value>
		public bool HasSessionId { get { return sessionId != null; } }

		/// <summary>
		/// Gets the session identifier.
		/// </summary>
		/// <value>The session identifier.</value>
		public string SessionId { get { return sessionId; } }
		
		private void setSessionId(string _sessionId){
			CFLog.Log ("MF_AUTH: Received Session Id");
			sessionId = _sessionId;
			
			// Every new session also reconnects Facebook if a token exists.
			if(FacebookManager.Instance.IsLoggedIn){
				MicroFireFacebookService.Instance.ConnectWithFacebook(null);
			}
			
			if(SessionIdReceived != null){
				SessionIdReceived();
			}
		}
		
		/// <summary>
		/// Invalidates the current session.
		/// </summary>
		public void InvalidateSession(){
			// Restarts the login sequence, but only if a session was actually held.
			if(sessionId != null){
				sessionId = null;
				Initialize();
			}
		}
		
		private string sessionId;
		
		//=========================================================================================
		//==================================== CONFLICT HANDLING ==================================
		//=========================================================================================
		
		public enum ConflictType {
			Facebook,
		}
		
		/// <summary>
		/// Event called when a	conflict is detected. Call ClearConflict after it's handled!
		/// </summary>
		public event Action AccountConflict = null;
		
		/// <summary>
		/// Gets a value indicating whether this instance has conflict.
		/// </summary>
		/// <value><c>true</c> if this instance has conflict; otherwise, <c>false</c>.</value>
		public bool HasConflict { get { return hasConflict; } }
		
		/// <summary>
		/// Gets the current conflict.
		/// </summary>
		/// <value>The conflict.</value>
		public ConflictType Conflict { get { return conflict; } }
		
		/// <summary>
		/// Gets the local user identifier, if it differs from remote user id
		/// </summary>
		/// <value>The local user id.</value>
		public string ConflictingLocalUser { get { return localUser; } }
		
		/// <summary>
		/// Gets the remote user with additional data in a dictionary, if local user does not match
		/// </summary>
		/// <value>The remote user.</value>
		public MicroFireFacebookService.ConflictingUser ConflictingRemoteUser { get { return remoteUser; } }
		
		/// <summary>
		/// Clears the conflict and changes the current session if remote session was chosen
		/// </summary>
		/// <param name="_discardSession">Old session will be preserved, if set to <c>true</c>.</param>
		public void ClearConflict(bool _discardSession = true){
			// The default keeps the current session and drops the remote one. Passing false
			// switches to the remote session and raises SessionIdReceived.
			if(_discardSession){
				conflictingSessionId = null;
			}else{
				setSessionId(conflictingSessionId);
			}
		
			hasConflict = false;
		}
		
		private void setConflict(ConflictType _type, string _localUser, MicroFireFacebookService.ConflictingUser _remoteUser, string _sessionId){
			hasConflict = true;
			conflict = _type;
			localUser = _localUser;
			remoteUser = _remoteUser;
			
			this.conflictingSessionId = _sessionId;
			
			// Raised after all conflict fields are set, so handlers can read them.
			if(AccountConflict != null){
				AccountConflict();
			}
		}
		
		private bool hasConflict;
		private ConflictType conflict;
		private string localUser;
		private MicroFireFacebookService.ConflictingUser remoteUser;
		
		private string conflictingSessionId;
		
		
		
		[System.Serializable]
		public class LoginResponse {
			public string userId;
			public string sessionId;
		}
		
		[System.Serializable]
		public class RegisterResponse {
			public string userId;
			public string password;
		}
	}
}
