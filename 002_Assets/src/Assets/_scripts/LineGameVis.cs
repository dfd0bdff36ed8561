using UnityEngine;
using System;

public partial class LineGameVis : GameVisBase
{
	internal NotesPool notesPool;

	public Texture2D keyMeshTexture;
	public Texture2D setnoteTexture;
	public Shader chainShader;
	public Shader keyShader;
	public Shader setnoteShader;
	Material keyMeshMaterial_blue;
	Material keyMeshMaterial_green;
	Material keyMeshMaterial_gray;
	Material keyMeshMaterial_flick;
	Material chainMaterial;
	Material chainMissedMaterial;

	public GroundScript groundScript;
	public TapBarScript tapBarScript;
	public TapEffects tapEffects;
	public CameraScript cameraScript;
	internal AutoTriggerPowerUpGroup autoTriggers;

	public const float chainWidth = 0.5f;
	public const float chainComboFrequency = 0.2f;
	public const float chainHoldTimeSpan = 0.2f;
	public const float flickDistanceThreshold = 0.1f;
	public const float flickTimeThreshold = 0.4f;

	bool needRecalculateAllVisual = false;
	int lanes = TheGame.Lanes;
	int[] processedLane = new int[TheGame.Lanes];

    public bool LastKeyDisappearedImmediate
    {
        get;
        private set;
    }
    public bool LastKeyDisappeared 
	{
		get;
		private set;
	}

	public void SpeedChanged(float oldSpeed, float newSpeed, bool isFixed)
	{
		RecalculateAllVisual();
	}

	public void ToggleMirror()
	{
		SequenceData.ToggleMirror();
		RecalculateAllVisual();
	}

	void RecalculateAllVisual()
	{
		needRecalculateAllVisual = true;
	}
	
	bool changingSpeed = false;
	void _RecalculateAllVisual()
	{
		changingSpeed = true;

		notesPool.PrecomputeChainPolys();

		for(int j=0,jc=seqManager.visibleChains.Count;j<jc;j++)
		{
			int i = seqManager.visibleChains[j];
			int gameObjIndex = SequenceData.keyMetas[i].chain.gameObjIndex;
			if(gameObjIndex < 0) continue;
			notesPool.UpdateChainMesh(gameObjIndex, i);
		}

		for(int j=0,jc=seqManager.visibleKeys.Count;j<jc;j++)
		{
			int i = seqManager.visibleKeys[j];
			int gameObjIndex = SequenceData.keyMetas[i].runtime.gameObjIndex;
			if(gameObjIndex >= 0)
			{
				notesPool.UpdateKeyTransform(gameObjIndex, i);
			}

			gameObjIndex = SequenceData.keyMetas[i].runtime.setNoteGameObjIndex;
			if(gameObjIndex < 0) continue;
			notesPool.UpdateSetKeyTransform(gameObjIndex, i);
		}

		#if UNITY_FLASH || UNITY_IPHONE
		System.GC.Collect ();
		#endif

		changingSpeed = false;
	}
	
	void LateUpdate()
	{
		if(needRecalculateAllVisual)
		{
			_RecalculateAllVisual();
			needRecalculateAllVisual = false;
		}
	}

	void ShowKey(int i)
	{
		SequenceData.keyMetas[i].runtime = new SequenceKeyRuntime();

		RecycleKey recycleKey = notesPool.GetRecycleKey(i, out SequenceData.keyMetas[i].runtime.gameObjIndex);

		Material mat;
		if(SequenceData.keyMetas[i].isChained)
		{
			mat = SequenceData.keyMetas[SequenceData.keyMetas[i].rootId].chain.isMiss ? keyMeshMaterial_gray : keyMeshMaterial_green;
		}
		else
		{
			mat = SequenceData.keyMetas[i].IsFlick ? keyMeshMaterial_flick : keyMeshMaterial_blue;
		}
		if(recycleKey.renderer.sharedMaterial != mat)
		{
			recycleKey.renderer.sharedMaterial = mat;
		}

		int setNoteGroupId = SequenceData.keyMetas[i].setNoteGroupId;
		if(SequenceData.keyMetas[i].isChained)
		{
			setNoteGroupId = SequenceData.keyMetas[SequenceData.keyMetas[i].rootId].setNoteGroupId;
		}
		if( setNoteGroupId != 0 && SetNote.Current[setNoteGroupId].finished == false )
		{
			notesPool.GetRecycleSetKey(i, out SequenceData.keyMetas[i].runtime.setNoteGameObjIndex);
		}
		else
		{
			SequenceData.keyMetas[i].runtime.setNoteGameObjIndex = -1;
		}
	}

	void KeyAppeared(int i)
	{
		if(SequenceData.keyMetas[i].ShouldBeVisible == false) return;
		if(SequenceData.keyMetas[i].isChained) return;
		
		ShowKey(i);
	}

	void KeyDisappearing(int i)
	{
		if(SequenceData.keyMetas[i].ShouldBeVisible == false) return;
		
		EvalJudge hitJudge = EvalJudge.Miss;
		if(SequenceData.keyMetas[i].isChained == false && changingSpeed == false)
		{
			if(SequenceData.keyMetas[i].runtime.isHit == false && SequenceData.keyMetas[i].runtime.isMiss == false)
			{
				hitJudge = hitEval.Eval(ref SequenceData.keyMetas[i], EvalJudge.Miss, SequenceData.keyMetas[i].IsFlick, false, false, true, false);
				if(hitJudge != EvalJudge.Miss)
				{
					SequenceData.keyMetas[i].runtime.isHit = true;
				}
				else
				{
					SequenceData.keyMetas[i].runtime.isMiss = true;
				}
			}
		}

		if(SequenceData.keyMetas[i].isChained == false)
		{
			if(SequenceData.keyMetas[i].runtime.gameObjIndex != -1)
			{
				notesPool.FreeRecycleKey(SequenceData.keyMetas[i].runtime.gameObjIndex);
				SequenceData.keyMetas[i].runtime.gameObjIndex = -1;
			}
			
			if(SequenceData.keyMetas[i].runtime.setNoteGameObjIndex != -1)
			{
				notesPool.FreeRecycleSetKey(SequenceData.keyMetas[i].runtime.setNoteGameObjIndex);
				SequenceData.keyMetas[i].runtime.setNoteGameObjIndex = -1;
			}
		}
		
		if(SequenceData.keyMetas[i].IsLastKeyInSequence)
		{
			LastKeyDisappearedImmediate = true;
			Invoke("ConfirmLastKeyDisappered", 1.0f);

		}
	}

	void ConfirmLastKeyDisappered()
	{
		LastKeyDisappeared = true;
		
		if(TheGame.IsThapsterMode && hitEval.IsAllMarvelous)
		{
			hitEval.ForceAllThapster();
			hitEval.ForceSetCombo(hitEval.maxScore.GetMaxCombo(true));
		}
		else if(!TheGame.IsThapsterMode && hitEval.IsAllPerfect)
		{
			hitEval.ForceAllPerfect();
			hitEval.ForceSetCombo(hitEval.maxScore.GetMaxCombo(false));
		}
		else if( hitEval.IsAllCombo )
		{
			hitEval.ForceSetCombo(hitEval.maxScore.GetMaxCombo((bool)TheGame.IsThapsterMode));
		}
		hitEval.EnsureNotOverMax(TheGame.IsThapsterMode);
	}

	void ChainAppeared(int i)
	{
		SequenceData.keyMetas[i].chain = new SequenceChainRuntime();

		RecycleKey recycleKey = notesPool.GetRecycleChain(i, out SequenceData.keyMetas[i].chain.gameObjIndex);
		recycleKey.renderer.sharedMaterial = chainMaterial;

		// precompute number of combo
		float fromBeat = SequenceData.keyMetas[i].beat;
		float toBeat = SequenceData.keyMetas[ SequenceData.keyMetas[i].endId ].beat;
		int comboCount = Mathf.CeilToInt((toBeat - fromBeat) / chainComboFrequency) + 1;
					
		comboCount = System.Math.Max(comboCount, SequenceData.keyMetas[i].chainKeysCount);
		
		SequenceData.keyMetas[i].chain.comboBeatRange = (toBeat - fromBeat) / (comboCount - 1);
		SequenceData.keyMetas[i].chain.totalCombo = comboCount;
		SequenceData.keyMetas[i].chain.isShort = (comboCount == 2);

		SequenceData.keyMetas[i].chain.isStraight = true;

		int tKeyId = i;
		
		int lane = -1;
		while(tKeyId != -1)
		{
			if(SequenceData.keyMetas[tKeyId].ShouldBeVisible)
			{
				ShowKey(tKeyId);
			}
			
			int thisLane = (int)SequenceData.keyMetas[tKeyId].value1;
			
			if(lane != -1 && lane != thisLane)
			{
				SequenceData.keyMetas[i].chain.isStraight = false;
			}
			lane = thisLane;
			
			tKeyId = SequenceData.keyMetas[tKeyId].childId;
		}
	}

	void ChainDisappearing(int i)
	{
		if(SequenceData.keyMetas[i].chain.isCompleted == false && autoTriggers != null)
		{
			EvalJudge ejudge;
			if(autoTriggers.TryProtect(TheGame.IsThapsterMode, EvalJudge.Miss, out ejudge))
			{
				while(SequenceData.keyMetas[i].chain.comboCount < SequenceData.keyMetas[i].chain.totalCombo)
				{
					SequenceData.keyMetas[i].chain.comboCount++;
					hitEval.Eval(	ref SequenceData.keyMetas[i],
									ejudge,
									false,
									true,
									SequenceData.keyMetas[i].chain.comboCount==1,
									false,
									false
								);
				}
				SequenceData.keyMetas[i].chain.isCompleted = true;
			}
		}

		if(SequenceData.keyMetas[i].chain.isCompleted == false && SequenceData.keyMetas[i].chain.isMiss == false)
		{
			SequenceData.keyMetas[i].chain.isMiss = true;
			hitEval.SetMissEval(ref SequenceData.keyMetas[i]);
		}

		int tKeyId = i;
		while(tKeyId != -1)
		{
			if(SequenceData.keyMetas[tKeyId].runtime.gameObjIndex != -1)
			{
				notesPool.FreeRecycleKey(SequenceData.keyMetas[tKeyId].runtime.gameObjIndex);
				SequenceData.keyMetas[tKeyId].runtime.gameObjIndex = -1;
			}
			
			if(SequenceData.keyMetas[tKeyId].runtime.setNoteGameObjIndex != -1)
			{
				notesPool.FreeRecycleSetKey(SequenceData.keyMetas[tKeyId].runtime.setNoteGameObjIndex);
				SequenceData.keyMetas[tKeyId].runtime.setNoteGameObjIndex = -1;
			}
			
			tKeyId = SequenceData.keyMetas[tKeyId].childId;
		}

		notesPool.FreeRecycleChain(SequenceData.keyMetas[i].chain.gameObjIndex);
	}

	public void SetKeyMaterialV1()
	{
		keyMeshMaterial_blue = new Material(keyShader);
		keyMeshMaterial_green = new Material(keyShader);
		keyMeshMaterial_gray = new Material(keyShader);
		keyMeshMaterial_flick = new Material(keyShader);

		keyMeshMaterial_blue.mainTexture = keyMeshTexture;
		keyMeshMaterial_green.mainTexture = keyMeshTexture;
		keyMeshMaterial_gray.mainTexture = keyMeshTexture;
		keyMeshMaterial_flick.mainTexture = keyMeshTexture;
		keyMeshMaterial_blue.mainTextureScale = new Vector2(0.5f, 0.245f);
		keyMeshMaterial_green.mainTextureScale = new Vector2(0.5f, 0.245f);
		keyMeshMaterial_gray.mainTextureScale = new Vector2(0.5f, 0.245f);
		keyMeshMaterial_flick.mainTextureScale = new Vector2(0.495f, 0.745f);
		keyMeshMaterial_blue.mainTextureOffset = new Vector2(0f, 0.7525f);
		keyMeshMaterial_green.mainTextureOffset = new Vector2(0f, 0.5025f);
		keyMeshMaterial_gray.mainTextureOffset = new Vector2(0f, 0.2525f);
		keyMeshMaterial_flick.mainTextureOffset = new Vector2(0.5025f, 0.2525f);

		chainMaterial = new Material(chainShader);
		chainMissedMaterial = new Material(chainShader);
		chainMaterial.mainTexture = keyMeshTexture;
		chainMissedMaterial.mainTexture = keyMeshTexture;
		chainMaterial.mainTextureScale = new Vector2(0.5f, 0.245f - 0.02f);
		chainMissedMaterial.mainTextureScale = new Vector2(0.5f, 0.245f - 0.02f);
		chainMaterial.mainTextureOffset = new Vector2(0f, 0.0025f + 0.01f);
		chainMissedMaterial.mainTextureOffset = new Vector2(0.5f, 0.0025f + 0.01f);

		keyMeshTexture = null;
	}

	public void SetKeyMaterialV2()
	{
		keyMeshMaterial_blue = new Material(keyShader);
		keyMeshMaterial_green = new Material(keyShader);
		keyMeshMaterial_gray = new Material(keyShader);
		keyMeshMaterial_flick = new Material(keyShader);

		keyMeshMaterial_blue.mainTexture = keyMeshTexture;
		keyMeshMaterial_green.mainTexture = keyMeshTexture;
		keyMeshMaterial_gray.mainTexture = keyMeshTexture;
		keyMeshMaterial_flick.mainTexture = keyMeshTexture;
		keyMeshMaterial_blue.mainTextureScale = new Vector2(0.245f, 0.245f);
		keyMeshMaterial_green.mainTextureScale = new Vector2(0.245f, 0.245f);
		keyMeshMaterial_gray.mainTextureScale = new Vector2(0.245f, 0.245f);
		keyMeshMaterial_flick.mainTextureScale = new Vector2(0.245f, 0.3725f);
		keyMeshMaterial_blue.mainTextureOffset = new Vector2(0.0025f, 0.2525f);
		keyMeshMaterial_green.mainTextureOffset = new Vector2(0.2525f, 0.2525f);
		keyMeshMaterial_gray.mainTextureOffset = new Vector2(0.5025f, 0.2525f);
		keyMeshMaterial_flick.mainTextureOffset = new Vector2(0.7525f, 0.2525f - 0.12625f);

		chainMaterial = new Material(chainShader);
		chainMissedMaterial = new Material(chainShader);
		chainMaterial.mainTexture = keyMeshTexture;
		chainMissedMaterial.mainTexture = keyMeshTexture;
		chainMaterial.mainTextureScale = new Vector2(0.495f, 0.245f - 0.1225f);
		chainMissedMaterial.mainTextureScale = new Vector2(0.495f, 0.245f - 0.1225f);
		chainMaterial.mainTextureOffset = new Vector2(0.0025f, 0.00125f);
		chainMissedMaterial.mainTextureOffset = new Vector2(0.5025f, 0.00125f);

		notesPool.SetKeyMaterialV2();

		keyMeshTexture = null;
	}

	protected override void OnStart()
	{
		notesPool = gameObject.AddComponent<NotesPool>();
		notesPool.InitSetNoteMaterial(setnoteShader, setnoteTexture);
		notesPool.AllocateNewKey(50);
		notesPool.AllocateNewChain(20);
		notesPool.AllocateNewSetKey(30);

		seqManager.KeyAppeared = KeyAppeared;
		seqManager.KeyDisappearing = KeyDisappearing;

		seqManager.ChainAppeared = ChainAppeared;
		seqManager.ChainDisappearing = ChainDisappearing;

		speedMultiplier.RegisterListener(SpeedChanged);

		notesPool.PrecomputeChainPolys();
		notesPool.SetKeyMaterialV1();
	}
	
	void CheckKeyInput(ref SequenceKeyMeta key)
	{
		if( key.runtime.timeAway < 0.32f )
		{
			int lane = (int)key.value1;
			TapBarScript.TapLaneInfo tapState = tapBarScript.tapStates[lane];
			if(key.value2 == 0)
			{
				if( tapState.usedThisFrame || tapState.usingForDrag )
				{
					return;
				}

				if( tapState.state_tap == TapBarScript.TapState.JustOn )
				{
					EvalJudge hitEvalState = hitEval.Eval(ref key, key.runtime.beatAway, false);
					if( hitEvalState != EvalJudge.Miss )
					{
						tapState.usedThisFrame = true;
						key.runtime.isHit = true;
						
						notesPool.keyPoolParent[ key.runtime.gameObjIndex ].renderer.enabled = false;
						if(key.runtime.setNoteGameObjIndex != -1)
						{
							notesPool.setKeyPoolParent[ key.runtime.setNoteGameObjIndex ].renderer.enabled = false;
						}
				
						tapEffects.ExplodeHit(lane);
						groundScript.SetEqualizerOn(lane);
					}
				}
			}
			else
			{
				if( key.runtime.flicking )
				{
					if( tapState.inputMeta.fingerId != key.runtime.flickingFingerId )
					{
						return;
					}
					tapState.usedThisFrameForFlickAndHold = true;

					if( key.runtime.flickElapsedTime > flickTimeThreshold )
					{
						KeyDisappearing(key.id);
						return;
					}
				
					float touchDistanceInch = Vector2.Distance(key.runtime.flickStartPos, tapState.inputMeta.touchPos) / Screen.dpi;
					if( touchDistanceInch >= flickDistanceThreshold )
					{
						// hitBeat = now + elapsed
						float grace = key.runtime.flickElapsedTime / SequenceData.period;
						EvalJudge hitEvalState = hitEval.Eval(ref key, key.runtime.beatAway + grace, true);

						if( hitEvalState != EvalJudge.Miss )
						{
							key.runtime.isHit = true;
							
							notesPool.keyPoolParent[ key.runtime.gameObjIndex ].renderer.enabled = false;
							if(key.runtime.setNoteGameObjIndex != -1)
							{
								notesPool.setKeyPoolParent[ key.runtime.setNoteGameObjIndex ].renderer.enabled = false;
							}

							tapEffects.ExplodeHit((int)key.value1);
							groundScript.SetEqualizerOn((int)key.value1);
						}
						key.runtime.flicking = false;
					}
					else
					{
						key.runtime.flickElapsedTime += Time.deltaTime;
					}
				}
				else
				{
					if( tapState.usedThisFrame || tapState.usingForDrag )
					{
						return;
					}
					
					if( tapState.state_tap == TapBarScript.TapState.JustOn )
					{
						key.runtime.flicking = true;
						key.runtime.flickElapsedTime = 0.0f;
						key.runtime.flickStartTime = Time.time;
						key.runtime.flickStartPos = tapState.inputMeta.touchPos;
						key.runtime.flickingFingerId = tapState.inputMeta.fingerId;
						tapState.usedThisFrameForFlickAndHold = true;
					}
				}
			}
		}
	}

	void ChainComplete(ref SequenceKeyMeta root)
	{
		notesPool.chainPoolParent[ root.chain.gameObjIndex ].renderer.enabled = false;
		
		int tKeyId = root.id;
		while(tKeyId != -1)
		{
			if(SequenceData.keyMetas[tKeyId].runtime.gameObjIndex != -1)
			{
				notesPool.keyPoolParent[ SequenceData.keyMetas[tKeyId].runtime.gameObjIndex ].renderer.enabled = false;
			}

			if(SequenceData.keyMetas[tKeyId].runtime.setNoteGameObjIndex != -1)
			{
				notesPool.setKeyPoolParent[ SequenceData.keyMetas[tKeyId].runtime.setNoteGameObjIndex ].renderer.enabled = false;
			}
			
			tKeyId = SequenceData.keyMetas[tKeyId].childId;
		}
	}
	
	bool ChainMiss(ref SequenceKeyMeta root)
	{
		if(autoTriggers != null)
		{
			EvalJudge ejudge;
			if(autoTriggers.TryProtect((bool)TheGame.IsThapsterMode, EvalJudge.Miss, out ejudge))
			{
				root.chain.forceOn = true;
				root.chain.dragging = true;
				root.chain.firstHitJudge = ejudge;
				return false;
			}
		}

		hitEval.SetMissEval(ref root);
		root.chain.isMiss = true;
		
		notesPool.chainPoolParent[ root.chain.gameObjIndex ].renderer.sharedMaterial = chainMissedMaterial;
		
		int tKeyId = root.id;
		while(tKeyId != -1)
		{
			if(SequenceData.keyMetas[tKeyId].runtime.gameObjIndex != -1)
			{
				notesPool.keyPoolParent[ SequenceData.keyMetas[tKeyId].runtime.gameObjIndex ].renderer.sharedMaterial = keyMeshMaterial_gray;
			}
			
			tKeyId = SequenceData.keyMetas[tKeyId].childId;
		}
		return true;
	}
	
	void CheckChainInput(ref SequenceKeyMeta root)
	{
		if( root.chain.forceOn == false && root.chain.hitall == false && root.chain.dragging && root.chain.isMiss == false )
		{
			if( ClientSettings.AutoPlay == false )
			if( inputManager.touchInput.fingers[root.chain.fingerId].simulatedPhase == TouchPhase.Ended )
			{
				if(ChainMiss(ref root))
				{
					return;
				}
			}
		}

		int candidateKeyId = root.id;

		if(root.chain.hitall)
		{
			candidateKeyId = root.endId;
		}
		else
		{
			while(candidateKeyId != -1)
			{
				if( root.chain.hitCount == SequenceData.keyMetas[candidateKeyId].indexInChain ) // match index
				{
					float hitBeatRightDif = SequenceData.keyMetas[candidateKeyId].beat - timer.currentBeat;
					float hitBeatRightTimeDif = hitBeatRightDif * SequenceData.period;
					int lane = (int)SequenceData.keyMetas[candidateKeyId].value1;
					TapBarScript.TapLaneInfo tapInput = tapBarScript.tapStates[lane];
					if(root.chain.forceOn == false && hitBeatRightTimeDif < -0.24f)
					{
						if(ChainMiss(ref root)) // passed! missed!
						{
							return;
						}
					}
					else
					{
						bool canHit = true;
						if( root.chain.forceOn == false )
						{
							if( root.chain.dragging )
							{
								canHit = hitBeatRightTimeDif < chainComboFrequency;
							}
							else
							{
								canHit = hitBeatRightTimeDif < 0.24f;
							}
						}

						if( canHit == false )
						{
							break;
						}
						
						if( root.chain.forceOn == false )
						{
							if( SequenceData.keyMetas[candidateKeyId].indexInChain == 0 && tapInput.usedThisFrame )
							{
								break;
							}
							if( SequenceData.keyMetas[candidateKeyId].indexInChain == 0 && tapInput.usingForDrag )
							{
								break;
							}
							if( SequenceData.keyMetas[candidateKeyId].indexInChain == 0 && tapInput.state_slide != TapBarScript.TapState.JustOn )
							{
								break;
							}
						}

						if(root.chain.dragging && root.chain.forceOn == false)
						{
							if( tapInput.inputMeta.fingerId != root.chain.fingerId )
							{
								break;
							}
						}
						
						if( root.chain.forceOn || tapInput.state_slide == TapBarScript.TapState.On || tapInput.state_slide == TapBarScript.TapState.JustOn )
						{
							if(root.chain.dragging == false)
							{
								root.chain.dragging = true;
								
								EvalJudge firstHitJudge = hitEval.GetJudge(hitBeatRightDif);
								if(autoTriggers != null)
								{
									autoTriggers.TryProtect(TheGame.IsThapsterMode, firstHitJudge, out firstHitJudge);
								}

								root.chain.firstHitJudge = firstHitJudge;
								
								root.chain.fingerId = tapInput.inputMeta.fingerId;
								
								tapInput.usedThisFrame = true;
								if(!root.chain.isStraight)
								{
									tapInput.usingForDrag = true;
								}
							}

							++root.chain.hitCount;

							if(root.chainKeysCount == root.chain.hitCount)
							{
								root.chain.hitall = true;
							}
						}
					}
					break;
				}
				candidateKeyId = SequenceData.keyMetas[candidateKeyId].childId;
			}
		}

		if( candidateKeyId != -1 && root.chain.dragging && root.chain.isCompleted == false )
		{
			float hitBeatRightDif = root.beat - timer.currentBeat;
			int nextCombo = Mathf.CeilToInt( Mathf.Abs(hitBeatRightDif) / root.chain.comboBeatRange );
			nextCombo = Mathf.Min(nextCombo, root.chain.totalCombo);

			while(root.chain.comboCount < nextCombo)
			{
				++root.chain.comboCount;
				
				int parentId = SequenceData.keyMetas[candidateKeyId].parentId;
				float fromLane = -1.0f;
				float toLane = SequenceData.keyMetas[candidateKeyId].value1;
				if(parentId != -1)
				{
					float hitBeat = SequenceData.keyMetas[candidateKeyId].beat;
					float lastHitBeat = SequenceData.keyMetas[parentId].beat;
					fromLane = SequenceData.keyMetas[parentId].value1;
					float lerpHere = (timer.currentBeat - lastHitBeat) / (hitBeat - lastHitBeat);
					float fcurrentLane = Mathf.Lerp(fromLane, toLane, lerpHere);
					toLane = Mathf.RoundToInt(fcurrentLane);
				}

				if(root.chain.forceOn == false)
				{
					tapEffects.ExplodeHit((int)toLane);
					groundScript.SetEqualizerOn((int)toLane);
		        	tapBarScript.SetHighlightOn((int)toLane, 0.15f);
				}

				bool makeFake = false;
				if(root.chain.forceOn)
				{
					if(	TheGame.GamePlayMode == GamePlayMode.Standard &&
						root.chain.firstHitJudge != EvalJudge.Perfect
					)
					{
						makeFake = true;
					}
					else if(TheGame.GamePlayMode == GamePlayMode.Thapster &&
						root.chain.firstHitJudge != EvalJudge.Marvelous
					)
					{
						makeFake = true;
					}
				}

				hitEval.Eval(ref root, root.chain.firstHitJudge, false, true, root.chain.comboCount==1, false, makeFake);
			}
			// completed?
			if(root.chain.hitall && root.chain.comboCount == root.chain.totalCombo)
			{
				root.chain.isCompleted = true;
				ChainComplete(ref root);
			}
		}
	}
	
	protected override void OnUpdate()
	{
		// Process:
		// Process all keys
		// Process all chains
		for(int i=0;i<lanes;++i)
		{
			processedLane[i] = 0;
		}

		bool rollingBackward = timer.IsRollingBackward;
		int visibleKeysCount = seqManager.visibleKeys.Count;
		for(int j=0;j<visibleKeysCount;++j)
		{
			int i = seqManager.visibleKeys[j];
			SequenceData.keyMetas[i].runtime.beatAway = SequenceData.keyMetas[i].beat - timer.currentBeat;
			SequenceData.keyMetas[i].runtime.timeAway = SequenceData.keyMetas[i].runtime.beatAway * SequenceData.period;
			
			if(SequenceData.keyMetas[i].isChained)
			{
				if(SequenceData.keyMetas[i].IsRoot)
				{
					if(SequenceData.keyMetas[i].chain.hitCount == 0)
					if(processedLane[(int)SequenceData.keyMetas[i].value1] == 0)
					{
						if(SequenceData.keyMetas[i].chain.isMiss || SequenceData.keyMetas[i].chain.isCompleted)
						{
							continue;
						}
						processedLane[(int)SequenceData.keyMetas[i].value1] = 2;
					}
				}
			}
			else
			{
				if(SequenceData.keyMetas[i].runtime.isHit || SequenceData.keyMetas[i].runtime.isMiss)
				{
					continue;
				}
				if(processedLane[(int)SequenceData.keyMetas[i].value1] == 0)
				{
					if(!rollingBackward)
					{
						CheckKeyInput( ref SequenceData.keyMetas[i] );
					}
					processedLane[(int)SequenceData.keyMetas[i].value1] = 1;
				}
			}
		}

		int visibleChainsCount = seqManager.visibleChains.Count;
		for(int j=0;j<visibleChainsCount;++j)
		{
			int i = seqManager.visibleChains[j];
			if(SequenceData.keyMetas[i].chain.isMiss || SequenceData.keyMetas[i].chain.isCompleted)
			{
				continue;
			}
			if(SequenceData.keyMetas[i].chain.hitCount == 0)
			{
				if(processedLane[(int)SequenceData.keyMetas[i].value1] != 3)
				{
					if(!rollingBackward)
					{
						CheckChainInput( ref SequenceData.keyMetas[i] );
					}
					processedLane[(int)SequenceData.keyMetas[i].value1] = 3;
				}
			}
			else
			{
				if(!rollingBackward)
				{
					CheckChainInput( ref SequenceData.keyMetas[i] );
				}
			}
		}

		#if UNITY_FLASH || UNITY_IPHONE
		System.GC.Collect ();
		#endif
	}
}
