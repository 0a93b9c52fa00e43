/*
 * Drives one black hole, for the human player or an AI opponent, that moves from joystick input,
 * grows by eating items and lower-level holes, and dies and revives on a timer. Start wires the
 * sensor events, takes the SphereCollider radius as the base size, applies pending power-ups, sets
 * up the first level and only then registers with LevelItemManager. Update runs OnUpdate each
 * frame once the game menu is ready. Items are pulled in through the sensor and scored in
 * FinishEatCallBack, other holes are eaten in OnTriggerStay, and both paths feed ExpUp, which
 * levels up and rescales the hole.
 */
using Gravity.ColorRoad;
using UnityEngine;
using System;
using UnityEngine.UI;
using Gravity;
using Gravity.DataBinding;
using System.Collections.Generic;
using System.Linq;

public class PlayerController : MonoBehaviour, IHole, IEatableTarget
{
    /// <summary>
    /// Every instance shares this hit buffer for the wall sphere cast, so at most five wall hits
    /// are considered per move.
    /// </summary>
    private static RaycastHit[] translationRaycasts = new RaycastHit[5];
    /// <summary>
    /// Seconds allowed between two hole kills for the second one to continue the combo.
    /// </summary>
    private static float ComboTime = 5f;
    private static int MaxComboNumber = 6;
    /// <summary>
    /// Popup formats indexed by combo number minus one; {0} takes the experience gained, and the
    /// six entries match MaxComboNumber.
    /// </summary>
    private static string[] ComboKill = new string[] { "吞食对手! +{0}分", "双杀对手! +{0}分", "三杀对手! +{0}分", "四杀对手! +{0}分", "五杀对手! +{0}分", "超神杀戮! +{0}分" };

    public bool IsDead
    {
        get
        {
            return isDead;
        }
    }

    /// <summary>
    /// OnTriggerStay compares these two values between holes; HoleSize is the collider radius after
    /// level scaling.
    /// </summary>
    public Vector3 TargetPosition
    {
        get
        {
            return transform.position;
        }
    }
    public float HoleSize
    {
        get
        {
            return holeSize;
        }
    }

    [Tag]
    public string[] targetTags;

    /// <summary>
    /// Speed gained per second while input is held, capped at moveSpeed.
    /// </summary>
    public float acceleration;

    public int defaultLayer;

    public int targetLayer;

    /// <summary>
    /// Height the hole is put back to on revive.
    /// </summary>
    public float repairPositionY;

    public float moveSpeed;
    /// <summary>
    /// Seconds a dead hole waits before ItemRevive runs.
    /// </summary>
    public float deadTime;

    public SensorController targetSensor;

    public GameObject blackHolePic;

    public GameObject currentCamera;

    public GameObject uiCamera;

    public Image expImage;

    public GameObject directionFlag;

    public ParticleSystem levelUpEffect;

    public GameObject avatarObj;

    public Transform medalPivot;

    [Header("飘分动画")]
    public Animator scoreAnimator;

    public float scoreTextShowTime;

    public Transform pipe;

    internal string playerName;

    internal string headIcon;

    internal bool isFlagHead;

    internal bool isPlayer;

    /// <summary>
    /// Counts per eaten kind, keyed "BeEaten", "EatTornado", "EatAI" or "Item_" plus the reward;
    /// created fresh in InitilizeLevelInfo.
    /// </summary>
    internal Dictionary<string, int> eatTargets;

    protected RoundTimer roundTimer;

    protected Collider[] colliderComponentsInThisObject;

    protected float deadTimer;

    protected MeshRenderer[] meshRender;

    protected HoleItemData holeItemData;

    protected int blackHoleCurrentExp;
    protected int currentLevel;
    protected bool isDead;

    /// <summary>
    /// holeSize is always originalHoleSize, the collider radius read in Start, times the current
    /// level's HoleScale.
    /// </summary>
    protected float holeSize, originalHoleSize;

    protected SphereCollider holeCollider;

    /// <summary>
    /// Set through LockTarget; while true, CanLock returns false. Death clears it.
    /// </summary>
    protected bool holeLocked;

    /// <summary>
    /// Experience threshold of the previous level, the lower end of the bar that ExpUp fills.
    /// </summary>
    protected int levelInitExp;

    protected LevelMode levelMode;

    Vector3 direction = Vector3.zero, previousPos;

    string killerName;

    AnimatorStateInfo animatorInfo;
    float animatorTimer;
    bool animationIsPlaying;
    float scoreTextShowTimer;
    bool isScoreTextShow;

    float currentSpeed;

    int comboNumber;
    float lastComboTime;

    /// <summary>
    /// initLevel, initCameraUpRate and initSpeed are filled by power-ups in InitilizePowerUp and
    /// stay zero without them.
    /// </summary>
    int initLevel;
    float initCameraUpRate;
    float initSpeed;
    internal bool protectInAdsorbedState = false;

    Transform playerCamera;

    private void Start()
    {
        levelMode = LevelItemManager.Instance.LevelMode;

        targetSensor.TriggerEnter += targetSensor_TriggerEnter;
        targetSensor.TriggerExit += targetSensor_TriggerExit;
        targetSensor.TriggerStay += targetSensor_TriggerStay;

        // The collider's radius at start is the unscaled base size; every later size is this value
        // times a level's HoleScale.
        holeCollider = GetComponent<SphereCollider>();
        holeSize = holeCollider.radius;
        originalHoleSize = holeSize;

        GameInput.Instance.Joysticker = GameInput.JoystickerMode.Floating;
        roundTimer = FindObjectOfType<RoundTimer>();

        colliderComponentsInThisObject = gameObject.GetComponentsInChildren<Collider>();

        isDead = false;
        deadTimer = 0f;

        meshRender = GetComponentsInChildren<MeshRenderer>();

        if (scoreAnimator != null)
        {
            animatorInfo = scoreAnimator.GetCurrentAnimatorStateInfo(0);
        }
        animatorTimer = 0f;
        animationIsPlaying = false;
        isScoreTextShow = false;
        scoreTextShowTimer = 0f;

        // Power-ups must be read before the level is set up, because InitilizePowerUp fills
        // initLevel, initSpeed and initCameraUpRate, which InitilizeLevelInfo uses.
        InitilizePowerUp();

        InitilizeLevelInfo();

        OnStart();
    }

    protected virtual void InitilizeLevelInfo()
    {
        //初始化玩家等级，
        currentLevel = Mathf.Max(1, initLevel);
        expImage.fillAmount = 0.0f;
        levelUpEffect.Stop();
        holeItemData = GameDataSet.Instance.GetHoleData(currentLevel, levelMode);

        blackHolePic.transform.localScale = holeItemData.HoleScale * Vector3.one;
        // The pipe follows the hole picture at 0.67 of its scale; ExpUp and ItemRevive repeat this
        // pairing.
        pipe.transform.localScale = blackHolePic.transform.localScale * 0.67f;
        holeSize = originalHoleSize * holeItemData.HoleScale;
        holeCollider.radius = holeSize;

        // initSpeed acts as a floor: with SpeedUp, level 3's speed is kept until a level's own
        // speed is higher.
        moveSpeed = Mathf.Max(holeItemData.MoveSpeed, initSpeed);

        eatTargets = new Dictionary<string, int>();
        if (currentCamera != null)
        {
            // The camera moves up and back along (0, 1, -1). With ScaleUp, initCameraUpRate
            // already sums levels 1 to 3, which is level 1's raise here plus the level 2 and 3
            // raises ExpUp would add.
            currentCamera.transform.localPosition += new Vector3(0f, 1, -1f) * Mathf.Max(initCameraUpRate, holeItemData.CameraUpRate);
        }
    }

    private void InitilizePowerUp()
    {
        // Only the human player consumes power-ups; AI holes keep the zero defaults.
        if (!isPlayer)
        {
            return;
        }
        Dictionary<PowerUpType, PowerUpConfig> AllPowerUp = PlayerPowerUpController.Instance.GetAllPowerUp();
        if (AllPowerUp == null)
        {
            return;
        }
        // Level 3 data is read once and supplies the SpeedUp floor.
        HoleItemData initHoleData = GameDataSet.Instance.GetHoleData(3, levelMode);
        foreach (var iterPowerUp in AllPowerUp)
        {
            switch (iterPowerUp.Key)
            {
                case PowerUpType.ScaleUp:
                    initLevel = 3;
                    // Sums the camera rates of levels 1, 2 and 3. ExpUp skips levels up to 3 for
                    // such a hole, so the raise is not applied twice.
                    for (int i = 1; i < initLevel + 1; i++)
                    {
                        initCameraUpRate += GameDataSet.Instance.GetHoleData(i, levelMode).CameraUpRate;
                    }
                    break;
                case PowerUpType.SpeedUp:
                    // SpeedUp keeps level 3's speed as a floor: at the start, on level-ups and on
                    // revive.
                    initSpeed = initHoleData.MoveSpeed;
                    break;
                default:
                    break;
            }
        }
        // Clearing consumes the power-ups, so a later start gets none unless they are added again.
        PlayerPowerUpController.Instance.ClearAllPowerUp();
    }

    protected virtual void OnStart()
    {
        // Registration comes last, after size and level are set.
        LevelItemManager.Instance.RegisterHole(this);
    }

    /// <summary>
    /// 玩家更新函数
    /// </summary>
    protected virtual void OnUpdate()
    {
        // Nothing below runs before the round starts or after it ends, including the death
        // countdown.
        if (!roundTimer.isStart)
        {
            return;
        }
        if (roundTimer.isGameOver)
        {
            return;
        }

        //如果正在飘分，执行以下
        if (isScoreTextShow)
        {
            scoreTextShowTimer += Time.deltaTime;
            if (scoreTextShowTimer >= scoreTextShowTime)
            {
                FollowBlackHoleMenuViewModel.Instance.ShowScoreTextInfo("0");
                FollowBlackHoleMenuViewModel.Instance.HideScoreTextInfo();

                isScoreTextShow = false;
                scoreTextShowTimer = 0f;
            }
        }
        //如果正在播放动画，执行以下代码
        if (animationIsPlaying)
        {
            animatorTimer += Time.deltaTime;
            if (animatorTimer >= 0.2f)
            {
                if (scoreAnimator)
                {
                    scoreAnimator.SetInteger("ScoreUp", 0);
                }
                animatorTimer = 0f;
                animationIsPlaying = false;
            }
        }

        // update dir
        var hMovement = GameInput.Instance.GetButtonRaw(GameInput.VirtualButton.Horizontal) * transform.right;
        var vMovement = GameInput.Instance.GetButtonRaw(GameInput.VirtualButton.Vertical) * transform.forward;

        this.direction = (hMovement + vMovement).normalized;
        direction.y = 0;

        if (direction.sqrMagnitude > 0)
        {
            //黑洞方向
            directionFlag.transform.forward = -direction;
            // Speed ramps linearly: with acceleration 10 and moveSpeed 5, full speed comes after
            // 0.5 s of held input. Releasing input drops it straight to 0.
            currentSpeed = Mathf.Min(moveSpeed, currentSpeed + acceleration * Time.deltaTime);
            UpdateMotion(direction);
        }
        else
        {
            currentSpeed = 0;
        }

        // The movement above runs whether or not the hole is dead; only the countdown below
        // depends on death.
        if (!isDead)
        {
            return;
        }

        // The menu shows whole seconds left, with each value truncated before subtracting:
        // deadTime 5 and deadTimer 2.7 show 3.
        GameMenuViewModel.Instance.UpdateDeathTime((Int32)deadTime - (Int32)deadTimer);

        deadTimer += Time.deltaTime;
        // At deadTime the hole revives where it is and the timer restarts.
        if (deadTimer >= deadTime)
        {
            GameMenuViewModel.Instance.HideDeathMenu();

            ItemRevive();

            deadTimer = 0;
        }
    }

    private void Update()
    {
        // Nothing updates until the game menu reports ready; OnTriggerStay clears that flag when a
        // Battle Royale run ends.
        if (!GameMenuViewModel.Instance.IsReady)
        {
            return;
        }

        OnUpdate();
        UpdateEnemyInfo();
    }

    /// <summary>
    /// For AI holes only, sets their UI camera's yaw to the player's UI camera yaw and keeps their
    /// own pitch and roll. The player's camera transform is looked up once through ScoreViewModel
    /// and cached.
    /// </summary>
    private void UpdateEnemyInfo()
    {
        if (isPlayer)
        {
            return;
        }
        if (uiCamera == null)
        {
            return;
        }
        if (playerCamera == null && ScoreViewModel.Instance.player != null)
        {
            playerCamera = ScoreViewModel.Instance.player.uiCamera.transform;
        }
        if (playerCamera == null)
        {
            return;
        }

        Vector3 euler;
        euler = uiCamera.transform.rotation.eulerAngles;
        euler.y = playerCamera.rotation.eulerAngles.y;
        uiCamera.transform.rotation = Quaternion.Euler(euler);
    }

    protected virtual void UpdateMotion(Vector3 direction)
    {
        // velocity is the per-frame step before speed is applied. The cast distance is its length
        // times currentSpeed, which is the distance this frame would cover.
        var velocity = direction * Time.deltaTime;
        // The probe radius scales with the hole's x scale.
        var radius = transform.localScale.x * 0.4f;

        var hitNum = Physics.SphereCastNonAlloc(transform.position, radius, direction, translationRaycasts, velocity.magnitude * currentSpeed,
                LayerMask.GetMask(new string[] { "Wall" }));

        if (hitNum > 0)
        {
            for (int i = 0; i < hitNum; i++)
            {
                var hit = translationRaycasts[i];

                // Each wall hit removes the velocity part along that hit's normal, so the hole
                // slides along walls instead of entering them. At a corner with two hits, both
                // parts are removed.
                velocity = Vector3.ProjectOnPlane(velocity, hit.normal);
            }
        }

        transform.position += velocity * currentSpeed;

        if (velocity.sqrMagnitude > 0 && velocity.sqrMagnitude < float.Epsilon &&
            !Physics.Raycast(transform.position, direction, radius, LayerMask.GetMask(new string[] { "Wall" })))
        {
            transform.position += velocity * Time.deltaTime * currentSpeed;
        }
    }

    public void SetKillerName(string name)
    {
        killerName = name;
    }

    public int GetRewardExp()
    {
        return holeItemData.RewardExp;
    }

    public int GetItemLevel()
    {
        return currentLevel;
    }

    public void LockTarget(bool flag)
    {
        holeLocked = flag;
    }

    public bool CanLock()
    {
        return !isDead && !holeLocked;
    }

    /// <summary>
    /// Adds experience and rises at most one level per call. If no data exists for the next level,
    /// it returns before adding anything, so a hole at the last level gains nothing more.
    /// </summary>
    public virtual void ExpUp(int exp)
    {
        int newLevel = currentLevel + 1;
        HoleItemData newLevelData = GameDataSet.Instance.GetHoleData(newLevel, levelMode);
        if (newLevelData == null)
        {
            return;
        }
        if (levelUpEffect != null && levelUpEffect.isPlaying)
        {
            levelUpEffect.Stop();
        }
        blackHoleCurrentExp += exp;
        // ExpData is the cumulative total needed to leave the current level, compared against the
        // running total blackHoleCurrentExp.
        if (blackHoleCurrentExp >= holeItemData.ExpData)
        {
            currentLevel++;

            if (levelUpEffect == null)
            {
                Debug.LogFormat("");
            }
            levelUpEffect.Play();
            blackHolePic.transform.localScale = Vector3.one * newLevelData.HoleScale;
            pipe.transform.localScale = blackHolePic.transform.localScale * 0.67f;

            holeSize = originalHoleSize * newLevelData.HoleScale;
            holeCollider.radius = holeSize;

            moveSpeed = Mathf.Max(newLevelData.MoveSpeed, initSpeed);
            if (currentCamera != null)
            {
                // A ScaleUp hole already got the camera raise for levels up to 3 at start, so it
                // only gets more above level 3.
                if (initCameraUpRate == 0 || currentLevel > 3)
                {
                    currentCamera.transform.localPosition += new Vector3(0f, 1, -1f) * newLevelData.CameraUpRate;
                }
            }
            // Order matters: the old threshold becomes the bar's lower end before holeItemData
            // moves to the new level.
            levelInitExp = holeItemData.ExpData;
            holeItemData = newLevelData;
            if (isPlayer)
            {
                GameAudioManager.Instance.PlaySingleAudio("Upgrade");
            }
        }

        // At level 10 the bar shows full. Otherwise it shows progress between thresholds:
        // levelInitExp 100, ExpData 250 and a total of 175 give 75 / 150 = 0.5.
        if (currentLevel == 10)
        {
            expImage.fillAmount = 1;
        }
        else
        {
            int remainExp = blackHoleCurrentExp - levelInitExp;
            int levelDistance = holeItemData.ExpData - levelInitExp;
            expImage.fillAmount = (float)remainExp / levelDistance;
        }
    }

    /// <summary>
    /// Death hides the hole by disabling all its colliders and scaling the picture to zero, and it
    /// releases any lock. OnUpdate then counts deadTimer up to deadTime.
    /// </summary>
    public virtual void ItemDie()
    {
        foreach (Collider curCollider in colliderComponentsInThisObject)
        {
            curCollider.enabled = false;
        }

        blackHolePic.transform.localScale = Vector3.zero;

        isDead = true;
        deadTimer = 0;
        holeLocked = false;
        if (uiCamera != null && uiCamera.activeInHierarchy)
        {
            uiCamera.SetActive(false);
        }
    }

    /// <summary>
    /// Restores the hole at its current level. Colliders come back on, and size, collider radius
    /// and speed are taken again from holeItemData. Height resets to repairPositionY while x and z
    /// stay.
    /// </summary>
    public void ItemRevive()
    {
        foreach (Collider curCollider in colliderComponentsInThisObject)
        {
            curCollider.enabled = true;
        }
        blackHolePic.transform.localScale = holeItemData.HoleScale * Vector3.one;
        pipe.transform.localScale = blackHolePic.transform.localScale * 0.67f;


        transform.position = new Vector3(transform.position.x, repairPositionY, transform.position.z);

        isDead = false;
        deadTimer = 0;

        holeSize = originalHoleSize * holeItemData.HoleScale;
        holeCollider.radius = holeSize;

        moveSpeed = Mathf.Max(holeItemData.MoveSpeed, initSpeed);

        if (uiCamera != null && !uiCamera.activeInHierarchy)
        {
            uiCamera.SetActive(true);
        }
    }

    public void UpdateExpImage()
    {
    }

    public void InstantiateBlackHoleAvatar(AvatarData playerData)
    {
        // The prefab is loaded from Resources by the avatar's InGameAssetName and placed at
        // avatarObj's origin with unit scale.
        GameObject avatar = Resources.Load<GameObject>("BlackHoles/BlackHole/" + playerData.InGameAssetName);
        GameObject avatarInstance = Instantiate(avatar);
        avatarInstance.transform.SetParent(this.avatarObj.transform);
        avatarInstance.transform.localPosition = Vector3.zero;
        avatarInstance.transform.localScale = Vector3.one;
    }

    public virtual void Kill()
    {
        // Unregisters before destroying so the manager no longer counts this hole.
        LevelItemManager.Instance.UnregisterHole(this);

        Destroy(gameObject);
    }

    public void AttachMedal(GameObject medal)
    {
        medal.transform.SetParent(medalPivot);
        medal.transform.localPosition = Vector3.zero;
        medal.transform.localRotation = Quaternion.identity;
        medal.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Handles contact with another hole tagged Player or Enemy. The other hole is eaten only when
    /// its level is lower and it lies fully inside this one.
    /// </summary>
    void OnTriggerStay(Collider other)
    {
        if (!other.CompareTag("Player") && !other.CompareTag("Enemy"))
            return;

        PlayerController enemy = other.GetComponent<PlayerController>();

        // The player counts as at least level 3 here, so it can eat level 1 and 2 holes before
        // reaching level 3.
        int playerLevel = currentLevel;
        if (isPlayer)
        {
            playerLevel = Mathf.Max(currentLevel, 3);
        }
        if (enemy.GetItemLevel() >= playerLevel)
        {
            return;
        }

        // Containment test: the distance between centres must not exceed the difference of the
        // radii. A holeSize of 3 and an enemy size of 1 allow at most 2.
        float holeSizeDis = holeSize - enemy.HoleSize;
        if ((enemy.TargetPosition - transform.position).sqrMagnitude > holeSizeDis * holeSizeDis)
        {
            return;
        }

        //add score to current player hole
        int addExp = enemy.GetRewardExp();

        ExpUp(addExp);

        // The victim dies first. In Battle Royale, AI victims are also removed for good, while the
        // player is never killed here.
        enemy.ItemDie();
        if (levelMode == LevelMode.BattleRoyale && !enemy.isPlayer)
        {
            enemy.Kill();
        }

        if (enemy.isPlayer)
        {
            // The count is kept on the eaten player's own tally.
            if (enemy.eatTargets.ContainsKey("BeEaten"))
            {
                enemy.eatTargets["BeEaten"]++;
            }
            else
            {
                enemy.eatTargets.Add("BeEaten", 1);
            }
            // Outside Battle Royale, the player gets the death menu with this hole's name. In
            // Battle Royale the player's run ends and the statistic screen opens.
            if (levelMode != LevelMode.BattleRoyale)
            {
                GameMenuViewModel.Instance.ShowDeathMenu(playerName);
            }
            else if (levelMode == LevelMode.BattleRoyale)
            {
                enemy.uiCamera.SetActive(false);
                GameMenuViewModel.Instance.IsReady = false;
                BattleRoyaleViewModel.Instance.OnEnterRoyaleStatistic("被<color=red>" + playerName + "</color>吞食ToT!", 0);
            }
            Handheld.Vibrate();
        }

        if (levelMode != LevelMode.Solo)
        {
            // In Battle Royale, when the manager holds a single hole, this hole's run ends with a
            // top hint. Otherwise a kill-feed entry shows both heads.
            if (levelMode == LevelMode.BattleRoyale &&
                LevelItemManager.Instance.holesContainer.Count == 1)
            {
                uiCamera.SetActive(false);
                GameMenuViewModel.Instance.IsReady = false;
                BattleRoyaleViewModel.Instance.OnEnterRoyaleStatistic(BattleRoyaleViewModel.GetRandomTopHint(), 0);
            }
            else
            {
                BattleRoyaleViewModel.Instance.ShowKillHeadInfo(headIcon, enemy.headIcon, isFlagHead, enemy.isFlagHead,
                    this is Tornado, enemy is Tornado);
            }
        }

        // The rest is player-only feedback and tallies.
        if (!isPlayer)
        {
            return;
        }
        FollowBlackHoleMenuViewModel.Instance.SetScoreText(addExp.ToString());
        // The combo must be updated before indexing ComboKill, which needs comboNumber between 1
        // and 6.
        UpdateCurrentComboNumber();
        string info = string.Format(ComboKill[comboNumber - 1], addExp.ToString());
        FollowBlackHoleMenuViewModel.Instance.ShowScoreTextInfo(info);
        isScoreTextShow = true;

        ScoreViewModel.Instance.UpdateBalckHoleInfo(playerName, addExp, currentLevel);
        GameMenuViewModel.Instance.AddEatCount();
        GameAudioManager.Instance.PlaySingleAudio("MonsterBorn1");

        Handheld.Vibrate();

        string key = enemy is Tornado ? "EatTornado" : "EatAI";
        if (eatTargets.ContainsKey(key))
        {
            eatTargets[key]++;
        }
        else
        {
            eatTargets.Add(key, 1);
        }
    }

    /// <summary>
    /// Passed to DoAdsorbe and run with the eaten object. It starts the score animation, then, for
    /// items at or below the current level, adds experience, updates scores, kills the item and
    /// tallies it.
    /// </summary>
    private void FinishEatCallBack(GameObject obj)
    {
        if (obj == null)
        {
            return;
        }

        if (!Tag.CheckTag(obj, targetTags))
        {
            return;
        }

        if (scoreAnimator)
        {
            scoreAnimator.SetInteger("ScoreUp", 1);
        }
        animationIsPlaying = true;

        if (obj.CompareTag("Item"))
        {
            IItemsDataInfo itemDataInfo = obj.GetComponentInParent<IItemsDataInfo>();

            if (itemDataInfo == null)
            {
                Debug.LogError("Invalid hierarchy design , collider must set as the child of itemInfo script");
            }
            // Items above the hole's own level give nothing; unlike hole kills, the player gets no
            // level-3 floor here.
            if (itemDataInfo.GetItemLevel() > currentLevel)
            {
                return;
            }
            if (isPlayer)
            {
                GameAudioManager.Instance.PlaySingleAudio("MonsterBorn1");
            }

            //add score to current player hole
            int addExp = itemDataInfo.GetRewardExp();
            ExpUp(addExp);

            if (isPlayer)
            {
                FollowBlackHoleMenuViewModel.Instance.SetScoreText(addExp.ToString());
                GameMenuViewModel.Instance.AddEatCount();
            }

            ScoreViewModel.Instance.UpdateBalckHoleInfo(playerName, addExp, currentLevel);

            itemDataInfo.Kill();

            if (isPlayer)
            {
                // Item tallies are keyed by reward, so an item worth 5 counts under "Item_5".
                string key = "Item_" + addExp;
                if (eatTargets.ContainsKey(key))
                {
                    eatTargets[key]++;
                }
                else
                {
                    eatTargets.Add(key, 1);
                }
            }
        }
    }

    /// <summary>
    /// Retries items still in the sensor each frame until DoAdsorbe accepts one. Moving its
    /// collider to targetLayer marks it as taken, so later frames skip it. Unlike TriggerEnter,
    /// there is no tag check or locked toast here.
    /// </summary>
    void targetSensor_TriggerStay(Collider obj)
    {
        if (roundTimer.isGameOver ||
            !roundTimer.isStart)
        {
            return;
        }

        //add a flag to active or deactive control of player 
        if (isDead)
        {
            return;
        }

        if (obj.CompareTag("Item"))
        {
            if (obj.gameObject.layer == targetLayer)
            {
                return;
            }

            ItemInfo itemInfo = obj.GetComponentInParent<ItemInfo>();

            if (itemInfo == null)
            {
                Debug.LogError("Invalid hierarchy design , collider must set as the child of itemInfo script");
                return;
            }

            if (itemInfo.adsorbedItem == null || itemInfo.adsorbedItem.DoAdsorbe(this, FinishEatCallBack) == false)
            {
                return;
            }

            obj.gameObject.layer = targetLayer;
        }
    }

    /// <summary>
    /// First-contact version of the stay handler. It checks targetTags and tells the player when an
    /// item is locked, then tries the same adsorption.
    /// </summary>
    void targetSensor_TriggerEnter(Collider obj)
    {
        if (roundTimer.isGameOver ||
            !roundTimer.isStart)
        {
            return;
        }

        //add a flag to active or deactive control of player 
        if (isDead)
        {
            return;
        }

        if (!Tag.CheckTag(obj, targetTags))
        {
            return;
        }

        if (obj.CompareTag("Item"))
        {
            ItemInfo itemInfo = obj.GetComponentInParent<ItemInfo>();

            if (itemInfo == null)
            {
                Debug.LogError("Invalid hierarchy design , collider must set as the child of itemInfo script");
                return;
            }

            if (isPlayer && !itemInfo.unlocked)
            {
                ToastViewModel.Instance.ShowText("解锁后才能吞食", true);
            }
            if (itemInfo.adsorbedItem == null || itemInfo.adsorbedItem.DoAdsorbe(this, FinishEatCallBack) == false)
            {
                return;
            }

            obj.gameObject.layer = targetLayer;
        }
    }

    void targetSensor_TriggerExit(Collider obj)
    {
    }

    /// <summary>
    /// Kills within ComboTime of the previous kill chain up, capped at 6; a longer gap restarts at
    /// 1. Kills at 10 s, 13 s and 17 s give 1, 2 and 3; one at 23 s gives 1.
    /// </summary>
    private void UpdateCurrentComboNumber()
    {
        if (Time.time - lastComboTime > ComboTime)
        {
            comboNumber = 1;
        }
        else
        {
            comboNumber++;
        }
        comboNumber = comboNumber <= MaxComboNumber ? comboNumber : MaxComboNumber;
        lastComboTime = Time.time;
    }
}
